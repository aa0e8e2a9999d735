/*
 * Hosts a JVM in this process and passes commands to it as byte arrays. The constructor loads
 * libjvm and reuses or creates the JVM. It then binds the JNI functions it needs from the JavaVM
 * and JNIEnv function tables into delegates and finds the JVM side's static execute method. Each
 * ExecuteCommand attaches the calling thread, copies the bytes into a Java array, calls execute
 * and copies the answer back, all under one static lock that Close also takes. Requests from the
 * other direction reach the handlers on the three events through ProcessCommand and the two Wired
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using PrisaRel.Api;
using PrisaRel.Helpers;

namespace TeltaRex.Gateway.Communication.Connections.Jni
{
  /// <summary>
  /// The JVM in this process, reached through JNI with P/Invoke: libjvm.so is loaded from the Java
  /// home and the JVM side's class is called with the bytes of each command. Every calling thread
  /// is attached as a daemon, so DestroyJavaVM does not wait for it. One JVM per process: a JVM
  /// that already runs in the process (made from another AppDomain) is used as it is.
  /// </summary>
  internal class JniConnection : IConnection
  {
    /// <summary>
    /// JNI return codes, and the version asked for at creation and by GetEnv.
    /// </summary>
    private const int JNI_OK = 0;
    private const int JNI_EDETACHED = -2;
    private const int JNI_VERSION_1_8 = 0x00010008;
    /// <summary>
    /// dlopen flags: resolve every symbol at load time and make the symbols visible to libraries
    /// loaded later.
    /// </summary>
    private const int RTLD_NOW = 2;
    private const int RTLD_GLOBAL = 0x100;
    private const string JvmSideClass = "RalvevexGateway";

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlopen(string file, int mode);

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlsym(IntPtr handle, string name);

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlerror();

    /// <summary>
    /// Follows the C layout of the JNI init arguments in field order; the last field is a one-byte
    /// jboolean.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct JavaVMInitArgs
    {
      public int version;
      public int nOptions;
      public IntPtr options;
      public byte ignoreUnrecognized;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int CreateJavaVM(out IntPtr vm, out IntPtr env, ref JavaVMInitArgs args);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetCreatedJavaVMs(out IntPtr vm, int bufferLength, out int count);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int VmCall(IntPtr vm);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int AttachThread(IntPtr vm, out IntPtr env, IntPtr args);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetEnv(IntPtr vm, out IntPtr env, int version);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FindClass(IntPtr env, string name);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr NewGlobalRef(IntPtr env, IntPtr obj);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeleteLocalRef(IntPtr env, IntPtr obj);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr GetStaticMethodID(IntPtr env, IntPtr type, string name, string signature);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr CallStaticObjectMethodA(IntPtr env, IntPtr type, IntPtr method, IntPtr[] args);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr NewByteArray(IntPtr env, int length);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetArrayLength(IntPtr env, IntPtr array);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ByteArrayRegion(IntPtr env, IntPtr array, int start, int length, [In, Out] byte[] buffer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate byte ExceptionCheck(IntPtr env);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ExceptionClear(IntPtr env);

    /// <summary>
    /// Static, so commands and Close from every instance share one lock, in line with one JVM per
    /// process.
    /// </summary>
    private static readonly object Sync = new object();
    private readonly IntPtr _vm;
    private bool _running;
    private readonly VmCall _destroyJavaVM, _detachCurrentThread;
    private readonly AttachThread _attachCurrentThreadAsDaemon;
    private readonly GetEnv _getEnv;
    private readonly DeleteLocalRef _deleteLocalRef;
    private readonly CallStaticObjectMethodA _callStaticObjectMethodA;
    private readonly NewByteArray _newByteArray;
    private readonly GetArrayLength _getArrayLength;
    private readonly ByteArrayRegion _getByteArrayRegion, _setByteArrayRegion;
    private readonly ExceptionCheck _exceptionCheck;
    private readonly ExceptionClear _exceptionClear;
    /// <summary>
    /// A global reference to the JVM side class and the id of its execute method, both kept for the
    /// object's lifetime.
    /// </summary>
    private readonly IntPtr _jvmSide, _execute;

    /// <summary>
    /// Starts the JVM with -Xmx maxHeapSize MB, -XX:MaxMetaspaceSize permGenMB MB (perm gen's
    /// successor) and a class path of the JVM side's jar and the system class loader jars.
    /// </summary>
    public JniConnection(string javaHome, int permGenMB, int maxHeapSize, String[] systemClassLoaderJars)
    {
      // Example: javaHome /opt/jdk gives /opt/jdk/lib/server/libjvm.so, while a null home gives
      // the relative lib/server/libjvm.so.
      var libjvm = Path.Combine(Path.Combine(Path.Combine(javaHome ?? "", "lib"), "server"), "libjvm.so");
      var library = dlopen(libjvm, RTLD_NOW | RTLD_GLOBAL);
      if (library == IntPtr.Zero)
      {
        throw new RalvevexException("The JVM library '{0}' could not be loaded: {1}", libjvm, Marshal.PtrToStringAnsi(dlerror()));
      }
      IntPtr env;
      int count;
      // Asks for at most one existing JVM. With count 0 none exists and one is created below;
      // otherwise _vm already holds it and the options below are not applied.
      Function<GetCreatedJavaVMs>(dlsym(library, "JNI_GetCreatedJavaVMs"))(out _vm, 1, out count);
      if (count == 0)
      {
        var classPath = new List<string> { ResourcesHelper.ExtractEmbeddedResource("Ralvevex.jvm.jar") };
        foreach (var pathOrJar in systemClassLoaderJars ?? new string[0])
        {
          // A directory adds the .jar files directly in it; any other entry is added as given.
          classPath.AddRange(Directory.Exists(pathOrJar) ? Directory.GetFiles(pathOrJar, "*.jar") : new[] { pathOrJar });
        }
        // Example: maxHeapSize 512 and permGenMB 128 give -Xmx512m and -XX:MaxMetaspaceSize=128m.
        var options = new[] {
          "-Xmx" + maxHeapSize + "m",
          "-XX:MaxMetaspaceSize=" + permGenMB + "m",
          "-Djava.class.path=" + string.Join(Path.PathSeparator.ToString(), classPath.ToArray())
        };
        // Each JNI option is two pointers, the option string and extra info. Three options
        // therefore take six pointer slots: the string goes at slot 2i and a null at 2i+1.
        var optionsPtr = Marshal.AllocHGlobal(options.Length * 2 * IntPtr.Size);
        for (var i = 0; i < options.Length; i++)
        {
          Marshal.WriteIntPtr(optionsPtr, 2 * i * IntPtr.Size, Marshal.StringToHGlobalAnsi(options[i]));
          Marshal.WriteIntPtr(optionsPtr, (2 * i + 1) * IntPtr.Size, IntPtr.Zero);
        }
        var args = new JavaVMInitArgs { version = JNI_VERSION_1_8, nOptions = options.Length, options = optionsPtr };
        var result = Function<CreateJavaVM>(dlsym(library, "JNI_CreateJavaVM"))(out _vm, out env, ref args);
        if (result != JNI_OK)
        {
          throw new RalvevexException("The JVM could not be started (JNI error {0}).", result);
        }
      }
      // Slots of the JavaVM function table; VmFunction reads _vm, which both branches above have
      // set.
      _destroyJavaVM = VmFunction<VmCall>(3);
      _detachCurrentThread = VmFunction<VmCall>(5);
      _getEnv = VmFunction<GetEnv>(6);
      _attachCurrentThreadAsDaemon = VmFunction<AttachThread>(7);
      _running = true;
      // env is only set when the JVM was created here; this call gets it in both cases, attaching
      // the thread if needed.
      env = AttachedEnv();
      // Slots of the JNIEnv function table, each read as the delegate type given; Get and Set
      // region share one signature.
      _deleteLocalRef = EnvFunction<DeleteLocalRef>(env, 23);
      _callStaticObjectMethodA = EnvFunction<CallStaticObjectMethodA>(env, 116);
      _getArrayLength = EnvFunction<GetArrayLength>(env, 171);
      _newByteArray = EnvFunction<NewByteArray>(env, 176);
      _getByteArrayRegion = EnvFunction<ByteArrayRegion>(env, 200);
      _setByteArrayRegion = EnvFunction<ByteArrayRegion>(env, 208);
      _exceptionClear = EnvFunction<ExceptionClear>(env, 17);
      _exceptionCheck = EnvFunction<ExceptionCheck>(env, 228);
      var jvmSide = EnvFunction<FindClass>(env, 6)(env, JvmSideClass);
      CheckException(env, "The JVM side class could not be found");
      // FindClass gives a local reference, so a global one is kept for use in later calls from any
      // thread.
      _jvmSide = EnvFunction<NewGlobalRef>(env, 21)(env, jvmSide);
      // The JNI signature ([B)[B names a method that takes and returns byte[].
      _execute = EnvFunction<GetStaticMethodID>(env, 113)(env, _jvmSide, "execute", "([B)[B");
      CheckException(env, "The JVM side has no execute method");
      // The thread that created the JVM was attached as a non-daemon thread: detach it so that it
      // is attached again as a daemon.
      _detachCurrentThread(_vm);
    }

    private static T Function<T>(IntPtr pointer)
    {
      // Going through object lets the Delegate result be cast to the type parameter T.
      return (T)(object)Marshal.GetDelegateForFunctionPointer(pointer, typeof(T));
    }

    private T VmFunction<T>(int index)
    {
      // The first word at _vm points to the function table, and each slot is one pointer wide. For
      // example, index 3 is read at byte 24 in a 64-bit process.
      return Function<T>(Marshal.ReadIntPtr(Marshal.ReadIntPtr(_vm), index * IntPtr.Size));
    }

    private static T EnvFunction<T>(IntPtr env, int index)
    {
      return Function<T>(Marshal.ReadIntPtr(Marshal.ReadIntPtr(env), index * IntPtr.Size));
    }

    /// <summary>
    /// The calling thread's JNIEnv, attaching the thread as a daemon when it is not attached.
    /// </summary>
    private IntPtr AttachedEnv()
    {
      IntPtr env;
      // Attaches only when GetEnv reports the thread detached, and throws only if that attach
      // fails.
      if (_getEnv(_vm, out env, JNI_VERSION_1_8) == JNI_EDETACHED && _attachCurrentThreadAsDaemon(_vm, out env, IntPtr.Zero) != JNI_OK)
      {
        throw new RalvevexException("The current thread could not be attached to the JVM.");
      }
      return env;
    }

    private void CheckException(IntPtr env, string message)
    {
      // Clearing the pending exception lets this thread make further JNI calls; the Java
      // exception's own text is not passed on.
      if (_exceptionCheck(env) != 0)
      {
        _exceptionClear(env);
        throw new RalvevexException(message);
      }
    }

    /// <summary>
    /// Hands the command's bytes to the JVM side and returns its answer. With detachThread the
    /// calling thread is detached afterwards.
    /// </summary>
    public object ExecuteCommand(object command, bool detachThread = false)
    {
      lock (Sync)
      {
        // Set false by Close, after which every command fails here.
        if (!_running)
        {
          throw new RalvevexException("The JVM is not running.");
        }
        var bytes = (byte[])command;
        var env = AttachedEnv();
        try
        {
          // Local references made on an attached native thread last until it detaches, so the
          // request and reply arrays are each deleted once used.
          var request = _newByteArray(env, bytes.Length);
          _setByteArrayRegion(env, request, 0, bytes.Length, bytes);
          var reply = _callStaticObjectMethodA(env, _jvmSide, _execute, new[] { request });
          _deleteLocalRef(env, request);
          // Checked before the reply is read, since a pending exception leaves no usable reply.
          CheckException(env, "The JVM side failed.");
          var answer = new byte[_getArrayLength(env, reply)];
          _getByteArrayRegion(env, reply, 0, answer.Length, answer);
          _deleteLocalRef(env, reply);
          return answer;
        }
        finally
        {
          if (detachThread)
          {
            // Runs in finally, so the thread is detached even when the call threw; the next
            // command attaches it again.
            _detachCurrentThread(_vm);
          }
        }
      }
    }

    /// <summary>
    /// Callbacks take the same path as commands and never detach the thread.
    /// </summary>
    public void ExecuteCallBack(object command)
    {
      ExecuteCommand(command);
    }

    public object ExecuteCallBackWithResult(object command)
    {
      return ExecuteCommand(command);
    }

    /// <summary>
    /// Raises MessageArrived; BinaryStreamProtocol's handler decodes the bytes, processes them and
    /// returns the encoded reply.
    /// </summary>
    public object ProcessCommand(object command)
    {
      return MessageArrived(command);
    }

    public byte[] GetValueByIndexWired(byte[] destObjOid, byte[] index)
    {
      return GetValueByIndexWiredEvent(destObjOid, index);
    }

    public byte[] GetFieldValueWired(byte[] fieldName, byte[] destObjOid)
    {
      return GetFieldValueWiredEvent(fieldName, destObjOid);
    }

    public event MessageArrivedHandler MessageArrived;
    public event GetValueByIndexWiredHandler GetValueByIndexWiredEvent;
    public event GetFieldValueWiredHandler GetFieldValueWiredEvent;

    public bool IsJVMRunning()
    {
      return _running;
    }

    /// <summary>
    /// Detaches the calling thread without sending a command; a later command attaches it again
    /// through AttachedEnv.
    /// </summary>
    public void DetachCurrentThread()
    {
      _detachCurrentThread(_vm);
    }

    /// <summary>
    /// Destroys the JVM. It can't be started again in this process.
    /// </summary>
    public void Close()
    {
      lock (Sync)
      {
        // _running is cleared first, so a second Close does nothing and later commands fail. The
        // calling thread is detached before DestroyJavaVM.
        if (_running)
        {
          _running = false;
          _detachCurrentThread(_vm);
          _destroyJavaVM(_vm);
        }
      }
    }
  }
}
