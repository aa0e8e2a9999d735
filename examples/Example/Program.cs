/*
 * Runs a Java ArrayList from .NET: activates with the three arguments, adds two strings and prints
 * the size, 2. The JVM is stopped after success and after a RalvevexException alike.
 */
using System;
using PrisaRel;
using PrisaRel.Api;

namespace Example
{
  /// <summary>
  /// Usage: Example.exe email licenseKey javaHome
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      try
      {
        Ralvevex.Activate(args[0], args[1], args[2]);
        JObject list = Ralvevex.New("java.util.ArrayList");
        list.Invoke("add", "first");
        list.Invoke("add", "second");
        Console.WriteLine("Size of the list: " + list.Invoke<int>("size"));
      }
      catch (RalvevexException e)
      {
        Console.WriteLine(e.Message);
      }
      Ralvevex.StopJVM();
    }
  }
}
