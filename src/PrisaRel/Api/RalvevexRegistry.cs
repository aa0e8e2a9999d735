using System.Reflection;
using PrisaRel.Api;
using PrisaRel.Helpers;

namespace PrisaRel.Api
{
  public interface IRalvevexRegistry
  {
    JLibrary AddReference(string pathOrJarName);
    JLibrary AddResourceReference(string resourceNameWithNamespace);
    void Activate(string email, string licenseKey, string javaHome);
    void Activate(string email, string licenseKey);
  }

  /// <summary>
  /// Derive from this and implement Configure to set up Ralvevex in code. initialize creates each
  /// subclass itself and passes the instance to its own Configure, so subclasses need a public
  /// parameterless constructor.
  /// </summary>
  public abstract class RalvevexRegistry : IRalvevexRegistry
  {
    public abstract void Configure(IRalvevexRegistry registry);

    public JLibrary AddReference(string pathOrJarName)
    {
      return Ralvevex.AddReference(pathOrJarName);
    }

    /// <summary>
    /// The resource is read from the assembly that declares the concrete subclass, not from this
    /// library.
    /// </summary>
    public JLibrary AddResourceReference(string resourceNameWithNamespace)
    {
      return Ralvevex.AddReference(ResourcesHelper.ExtractEmbeddedResource(
        Assembly.GetAssembly(GetType()), resourceNameWithNamespace));
    }

    public void Activate(string email, string licenseKey, string javaHome)
    {
      Ralvevex.Activate(email, licenseKey, javaHome);
    }

    public void Activate(string email, string licenseKey)
    {
      Ralvevex.Activate(email, licenseKey);
    }

  }
}
