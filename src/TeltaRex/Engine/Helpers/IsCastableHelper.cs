using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TeltaRex.Engine.Helpers
{
  /// <summary>
  /// Tells whether a value of one type converts to another: by assignment, by a numeric
  /// conversion, or by a user-defined conversion operator. With implicitly, only implicit
  /// conversions count.
  /// </summary>
  internal static class IsCastableHelper
  {
    /// <summary>
    /// The implicit numeric conversions of C#; every numeric type converts explicitly to every
    /// other.
    /// </summary>
    private static readonly Dictionary<Type, Type[]> ImplicitNumeric = new Dictionary<Type, Type[]>
    {
      { typeof(sbyte), new[] { typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
      { typeof(byte), new[] { typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
      { typeof(short), new[] { typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
      { typeof(ushort), new[] { typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
      { typeof(int), new[] { typeof(long), typeof(float), typeof(double), typeof(decimal) } },
      { typeof(uint), new[] { typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
      { typeof(long), new[] { typeof(float), typeof(double), typeof(decimal) } },
      { typeof(ulong), new[] { typeof(float), typeof(double), typeof(decimal) } },
      { typeof(char), new[] { typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
      { typeof(float), new[] { typeof(double) } },
      { typeof(double), new Type[0] },
      { typeof(decimal), new Type[0] },
    };

    public static bool IsCastableTo(Type from, Type to, bool implicitly)
    {
      if (to.IsAssignableFrom(from))
      {
        return true;
      }
      if (ImplicitNumeric.ContainsKey(from) && ImplicitNumeric.ContainsKey(to))
      {
        return !implicitly || ImplicitNumeric[from].Contains(to);
      }
      return from.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(to.GetMethods(BindingFlags.Public | BindingFlags.Static))
        .Any(m => (m.Name == "op_Implicit" || (!implicitly && m.Name == "op_Explicit"))
          && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }
  }
}
