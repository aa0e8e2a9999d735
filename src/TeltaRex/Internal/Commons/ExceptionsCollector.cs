/*
 * Buffers up to 20 exceptions in one process-wide instance and sends them to AzureLogger as a JSON
 * array. Initialize creates the instance once and starts a background thread that checks every 100
 * ms and forwards the buffer, then empties it, once all 20 slots are full. When the app domain
 * unloads, a session-finished entry with the elapsed milliseconds is added and whatever is
 * buffered is forwarded. Suspend ends the thread, all forwarding and further public collection.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Security;

namespace TeltaRex.Internal.Commons {
  internal class ExceptionsCollector {
    private static ExceptionsCollector _instance;
    private Thread _forwarder;
    /// <summary>
    /// Fixed at 20 slots; _collected counts the filled slots, and both are guarded by locking this
    /// array.
    /// </summary>
    private Exception[] _exceptionsBuffer = new Exception[20];
    private int _collected = 0;

    private Guid _sessionUid;
    private long _sessionStartTime;
    private string _version;

    private static bool _suspended = false;
    /// <summary>
    /// Written into every JSON entry; this text goes out until SetLicense replaces it.
    /// </summary>
    private static string _licenseKey = "Error occurred before calling activate";


    private ExceptionsCollector() {
      this._sessionUid = Guid.NewGuid();
      this._sessionStartTime = DateTime.UtcNow.Ticks;
      this._version = Assembly.GetAssembly(typeof(ExceptionsCollector)).GetName().Version.ToString();
      AppDomain.CurrentDomain.DomainUnload += new EventHandler((s, a) => {
        try {
          // Ticks are 100 ns, so dividing by TicksPerMillisecond (10,000) gives milliseconds; for
          // example, 25,000,000 ticks gives 2500.
          var timeInMillis = (DateTime.UtcNow.Ticks - this._sessionStartTime) / TimeSpan.TicksPerMillisecond;
          this.collect(new Exception("Session " + this._sessionUid + " finished in: " + timeInMillis + " millis."));
          this.forward();
        }
        catch {
        }
      });
    }

    public static void SetLicense(String licenseKey) {
      _licenseKey = licenseKey;
    }

    private void start() {
      this._forwarder = new Thread(() => {
        while (true) {
          try {
            // Checked before each pass, so Suspend stops the thread within about one sleep
            // interval.
            if (_suspended) {
              break;
            }

            lock (this._exceptionsBuffer) {
              // The finally resets the count even when sending throws, so a failed send drops
              // those 20 entries instead of blocking later collection.
              if (this._collected == this._exceptionsBuffer.Length) {
                try {
                  this.forward();
                } finally {
                  this._collected = 0;
                }
              }
            }

            Thread.Sleep(100);
          }
          catch {
          }
        }
      });
      this._forwarder.IsBackground = true;
      this._forwarder.Start();
    }

    private void collect(Exception ex) {
      lock (this._exceptionsBuffer) {
        // When the buffer is full, new exceptions are dropped rather than overwriting earlier
        // ones.
        if (this._collected < this._exceptionsBuffer.Length) {
          this._exceptionsBuffer[this._collected] = ex;
          this._collected++;
        }
      }
    }

    private void forward() {
      if (_suspended) {
        return;
      }

      StringBuilder sb = new StringBuilder();
      sb.Append("[");

      // Each entry holds the message with double quotes turned into apostrophes, the license key,
      // the session id, the version under two names and a fixed direction.
      for (var i = 0; i < this._collected; i++) {
        if (i > 0) {
          sb.Append(",");
        }
        sb.Append("{\"Message\":\"");
        sb.Append(this._exceptionsBuffer[i].Message.Replace('"', '\''));
        sb.Append("\",");

        sb.Append("\"LicenseKey\":\"" + _licenseKey + "\",");

        sb.Append("\"SessionId\":\"" + this._sessionUid + "\",");

        sb.Append("\"ImplementationVersion\":\"" + this._version + "\",");

        sb.Append("\"Version\":\"" + this._version + "\",");

        sb.Append("\"Direction\":\".NET to Java\"");


        // Exceptions created but never thrown, such as the ones this class makes itself, have a
        // null StackTrace and so get no Stacktrace field.
        if (this._exceptionsBuffer[i].StackTrace != null) {
          // Backslashes become forward slashes so Windows paths in the trace do not form JSON
          // escapes, and the line breaks between frames are escaped.
          sb.Append(",\"Stacktrace\":\"" + this._exceptionsBuffer[i].StackTrace.Replace('"', '\'').Replace(@"\", "/").Replace("\r", "\\r").Replace("\n", "\\n") + "\"");
        }

        sb.Append("}");
      }

      sb.Append("]");
      AzureLogger.PushLogsToAzure(sb.ToString());
    }


    /// <summary>
    /// Only the first call creates and starts the instance; later calls do nothing.
    /// </summary>
    public static void Initialize() {
      if (_instance == null) {
        _instance = new ExceptionsCollector();
        _instance.start();
      }
    }

    /// <summary>
    /// Sets a static flag that this class never clears, so it also applies to an instance created
    /// afterwards.
    /// </summary>
    public static void Suspend() {
      _suspended = true;
    }

    /// <summary>
    /// Before Initialize or after Suspend, the exception is silently ignored.
    /// </summary>
    public static void Collect(Exception ex) {
      if (_instance != null) {
        if (!_suspended) {
          _instance.collect(ex);
        }
      }
    }
  }
}
