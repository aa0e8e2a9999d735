/*
 * Copies an embedded manifest resource into a new temporary file and returns that file's path. The
 * two shorter overloads read from this helper's own assembly.
 */
using System.IO;
using System.Reflection;

namespace PrisaRel.Helpers
{
  public static class ResourcesHelper
  {

    /// <summary>
    /// The two parts are joined as they are, so the caller supplies the dot: "A.B." plus "x.jar"
    /// gives "A.B.x.jar".
    /// </summary>
    public static string ExtractEmbeddedResource(string namespacePath, string file)
    {
      return ResourcesHelper.ExtractEmbeddedResource(namespacePath + file);
    }

    public static string ExtractEmbeddedResource(string fullPath)
    {
      return ResourcesHelper.ExtractEmbeddedResource(System.Reflection.Assembly.GetExecutingAssembly(), fullPath);
    }
    public static string ExtractEmbeddedResource(System.Reflection.Assembly assembly, string fullPath)
    {
      using (Stream inputStream = assembly.GetManifestResourceStream(fullPath))
      {
  
        // GetTempFileName creates an empty, uniquely named file, and FileMode.Create then
        // overwrites it.
        string tmpJar = Path.GetTempFileName();

        using (var outputStream = new FileStream(tmpJar, FileMode.Create))
        {

          // Copies one byte per pass, Length times.
          for (int i = 0; i < inputStream.Length; i++)
          {
            outputStream.WriteByte((byte)inputStream.ReadByte());
          }
          outputStream.Close();
        }
        return tmpJar;
      }
    }

  }
}
