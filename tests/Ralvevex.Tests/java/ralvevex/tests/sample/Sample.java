package ralvevex.tests.sample;

/** The tests' Java class: fields, static fields, overloads, arrays, an enum and an exception. */
public class Sample {
  public enum Color { RED, GREEN }

  public int number;
  public static String label = "start";

  public Sample() {
  }

  public Sample(int number) {
    this.number = number;
  }

  public int next() {
    return ++number;
  }

  public int add(Sample other) {
    return number + other.number;
  }

  public Sample[] pair() {
    return new Sample[] { new Sample(number), new Sample(number + 1) };
  }

  public int[] range(int count) {
    int[] values = new int[count];
    for (int i = 0; i < count; i++) {
      values[i] = i;
    }
    return values;
  }

  public static int twice(int value) {
    return 2 * value;
  }

  public static long twice(long value) {
    return 4 * value;
  }

  public static String name(Color color) {
    return "color " + color.name();
  }

  public static void fail(String message) {
    throw new IllegalStateException(message);
  }
}
