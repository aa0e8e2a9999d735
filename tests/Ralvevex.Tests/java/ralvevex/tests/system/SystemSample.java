package ralvevex.tests.system;

/** Lies in system/system.jar, which only the system class loader reference brings in. */
public class SystemSample {
  public static String where() {
    return "system";
  }
}
