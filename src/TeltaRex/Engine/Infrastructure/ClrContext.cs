using System;
using System.Collections.Concurrent;
using System.Threading;

namespace TeltaRex.Engine.Infrastructure
{
  /// <summary>
  /// The .NET side's state for commands from Java: objects by string id, types by int id and
  /// cached actions by int id.
  /// </summary>
  internal class ClrContext
  {
    private readonly ConcurrentDictionary<string, object> _objects = new ConcurrentDictionary<string, object>();
    private readonly ConcurrentDictionary<int, Type> _types = new ConcurrentDictionary<int, Type>();
    private readonly ConcurrentDictionary<int, ICachedAction> _cachedActions = new ConcurrentDictionary<int, ICachedAction>();
    private int _lastId;

    /// <summary>
    /// When set, invoked methods and their results are written to the console.
    /// </summary>
    public bool Debug { get; set; }

    public bool ObjectsContainsKey(string oid)
    {
      return _objects.ContainsKey(oid);
    }

    public object GetObject(string oid)
    {
      return _objects[oid];
    }

    public void ReplaceObject(string oid, object value)
    {
      _objects[oid] = value;
    }

    /// <summary>
    /// Keeps the object under a new id and returns the id.
    /// </summary>
    public string AddObject(object value)
    {
      var oid = Interlocked.Increment(ref _lastId).ToString();
      _objects[oid] = value;
      return oid;
    }

    public int AddType(Type type)
    {
      var id = Interlocked.Increment(ref _lastId);
      _types[id] = type;
      return id;
    }

    public Type GetType(int id)
    {
      return _types[id];
    }

    public int AddCachedAction(ICachedAction action)
    {
      var id = Interlocked.Increment(ref _lastId);
      _cachedActions[id] = action;
      return id;
    }

    public ICachedAction GetCachedAction(int id)
    {
      return _cachedActions[id];
    }
  }
}
