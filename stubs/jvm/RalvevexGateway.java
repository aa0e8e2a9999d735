// Stand-in for the maker's Java runtime (the JVM side of the gateway), which can't be had here.
// JniConnection loads it from the jar embedded in Ralvevex.dll and calls execute with each message;
// the work is done with Java reflection. The message and tag numbers are those of Commands and
// KnownTypes in TeltaRex: keep them in step.
import java.io.ByteArrayInputStream;
import java.io.ByteArrayOutputStream;
import java.io.DataInputStream;
import java.io.DataOutputStream;
import java.io.File;
import java.io.FileNotFoundException;
import java.io.IOException;
import java.lang.reflect.Array;
import java.lang.reflect.Constructor;
import java.lang.reflect.Executable;
import java.lang.reflect.Field;
import java.lang.reflect.InvocationTargetException;
import java.lang.reflect.Method;
import java.lang.reflect.Modifier;
import java.net.URL;
import java.net.URLClassLoader;
import java.nio.charset.StandardCharsets;
import java.util.ArrayList;
import java.util.Arrays;
import java.util.List;
import java.util.Map;
import java.util.concurrent.ConcurrentHashMap;
import java.util.concurrent.atomic.AtomicInteger;

public final class RalvevexGateway {
  static final int LOAD_LIBRARY = 1, LOAD_CLASS = 3, CREATE_INSTANCE = 4, INVOKE_METHOD = 5, GET_FIELD = 6,
      GET_STATIC_FIELD = 8, SET_FIELD = 9, INVOKE_STATIC_METHOD = 10, SET_STATIC_FIELD = 11, DISPOSE_OBJECT = 12,
      LIBRARY_REFERENCE = 17, CLASS_REFERENCE = 18, INSTANCE_REFERENCE = 19, INSTANCE_REFERENCE_ARRAY = 20,
      EXCEPTION = 21, VALUE = 22, ARRAY = 23, CACHED_INVOKE_METHOD = 32, INSTANCE_REFERENCE_WITH_CACHE_ID = 33,
      INSTANCE_REFERENCE_ARRAY_WITH_CACHE_ID = 34, VALUE_WITH_CACHE_ID = 35, MIXED_ARRAY_WITH_CACHE_ID = 36,
      CREATE_ENUM = 39, INVOKE_METHOD_AND_CACHE = 41, CLASS_REFERENCE_FROM_BASIC_NAMESPACE = 42;
  static final int NULL_REFERENCE = 4, REFERENCE = 5, INT32 = 6, BOOLEAN = 7, BYTE = 8, CHAR = 9, DOUBLE = 10,
      SINGLE = 11, INT64 = 12, SBYTE = 13, INT16 = 15, STRING = 19;

  /** Every library goes into this one loader; classes of the basic namespace are looked up through it too. */
  static final class Libraries extends URLClassLoader {
    Libraries() { super(new URL[0], ClassLoader.getSystemClassLoader()); }
    void add(File jar) throws IOException { addURL(jar.toURI().toURL()); }
  }

  static final Libraries libraries = new Libraries();
  static final AtomicInteger ids = new AtomicInteger();
  static final Map<Integer, Boolean> libraryIds = new ConcurrentHashMap<>();
  static final Map<Integer, Class<?>> classes = new ConcurrentHashMap<>();
  static final Map<String, Object> objects = new ConcurrentHashMap<>();
  /** Cache id to {target object, method}. */
  static final Map<Integer, Object[]> cached = new ConcurrentHashMap<>();

  /** Takes one message and answers with one; a failure is answered as an exception message. */
  public static byte[] execute(byte[] message) {
    try {
      DataInputStream in = new DataInputStream(new ByteArrayInputStream(message));
      int kind = in.readUnsignedByte();
      List<Object> args = new ArrayList<>();
      while (in.available() > 0) {
        args.add(read(in));
      }
      return run(kind, args);
    } catch (Throwable t) {
      Throwable cause = t instanceof InvocationTargetException ? t.getCause() : t;
      return reply(EXCEPTION, cause.getClass().getName(), cause.getMessage());
    }
  }

  static byte[] run(int kind, List<Object> a) throws Exception {
    switch (kind) {
      case LOAD_LIBRARY: {
        File path = new File((String) a.get(0));
        if (!path.exists()) {
          throw new FileNotFoundException(path.getPath());
        }
        File[] jars = path.isDirectory() ? path.listFiles((dir, name) -> name.endsWith(".jar")) : new File[] { path };
        for (File jar : jars) {
          libraries.add(jar);
        }
        int id = ids.incrementAndGet();
        libraryIds.put(id, true);
        return reply(LIBRARY_REFERENCE, id);
      }
      case LOAD_CLASS: {
        boolean basic = "".equals(a.get(0));
        if (!basic && !libraryIds.containsKey(a.get(0))) {
          throw new IllegalArgumentException("Unknown library id " + a.get(0));
        }
        int id = ids.incrementAndGet();
        classes.put(id, Class.forName((String) a.get(1), true, libraries));
        return reply(basic ? CLASS_REFERENCE_FROM_BASIC_NAMESPACE : CLASS_REFERENCE, id);
      }
      case CREATE_INSTANCE: {
        Object[] args = a.subList(1, a.size()).toArray();
        Constructor<?> c = (Constructor<?>) choose(type(a.get(0)).getConstructors(), null, args);
        return reply(INSTANCE_REFERENCE, register(c.newInstance(args)));
      }
      case INVOKE_METHOD:
      case INVOKE_STATIC_METHOD: {
        boolean isStatic = kind == INVOKE_STATIC_METHOD;
        Object target = isStatic ? null : object(a.get(0));
        Class<?> type = isStatic ? type(a.get(0)) : target.getClass();
        Object[] args = a.subList(2, a.size()).toArray();
        Method m = (Method) choose(type.getMethods(), (String) a.get(1), args);
        return result(accessible(m).invoke(target, args), null);
      }
      case INVOKE_METHOD_AND_CACHE: {
        Object target = object(a.get(0));
        Method m = accessible((Method) choose(target.getClass().getMethods(), (String) a.get(1), new Object[0]));
        int id = ids.incrementAndGet();
        cached.put(id, new Object[] { target, m });
        return result(m.invoke(target), id);
      }
      case CACHED_INVOKE_METHOD: {
        Object[] entry = cached.get(a.get(0));
        return result(((Method) entry[1]).invoke(entry[0], a.subList(1, a.size()).toArray()), null);
      }
      case GET_FIELD:
        return result(field(object(a.get(0)).getClass(), a.get(1)).get(object(a.get(0))), null);
      case GET_STATIC_FIELD:
        return result(field(type(a.get(0)), a.get(1)).get(null), null);
      case SET_FIELD:
        field(object(a.get(0)).getClass(), a.get(1)).set(object(a.get(0)), a.get(2));
        return reply(VALUE, (Object) null);
      case SET_STATIC_FIELD:
        field(type(a.get(0)), a.get(1)).set(null, a.get(2));
        return reply(VALUE, (Object) null);
      case CREATE_ENUM: {
        @SuppressWarnings({ "unchecked", "rawtypes" })
        Object constant = Enum.valueOf((Class) type(a.get(0)), (String) a.get(1));
        return reply(CREATE_ENUM, type(a.get(0)).getName(), a.get(1), register(constant));
      }
      case DISPOSE_OBJECT:
        objects.remove(a.get(0));
        return reply(VALUE, (Object) null);
      default:
        throw new UnsupportedOperationException("Unknown message type " + kind);
    }
  }

  static Class<?> type(Object id) {
    Class<?> type = classes.get(id);
    if (type == null) {
      throw new IllegalArgumentException("Unknown class id " + id);
    }
    return type;
  }

  static Object object(Object oid) {
    Object target = objects.get(oid);
    if (target == null) {
      throw new IllegalArgumentException("Unknown object id " + oid);
    }
    return target;
  }

  static Field field(Class<?> type, Object name) throws NoSuchFieldException {
    return type.getField((String) name);
  }

  static String register(Object target) {
    String oid = String.valueOf(ids.incrementAndGet());
    objects.put(oid, target);
    return oid;
  }

  /** The overload whose parameters take the arguments with the fewest conversions. */
  static Executable choose(Executable[] candidates, String name, Object[] args) throws NoSuchMethodException {
    Executable best = null;
    int bestCost = Integer.MAX_VALUE;
    for (Executable e : candidates) {
      if ((name != null && !e.getName().equals(name)) || e.getParameterCount() != args.length) {
        continue;
      }
      int cost = 0;
      Class<?>[] types = e.getParameterTypes();
      for (int i = 0; i < args.length && cost < Integer.MAX_VALUE; i++) {
        int c = cost(types[i], args[i]);
        cost = c < 0 ? Integer.MAX_VALUE : cost + c;
      }
      if (cost < bestCost) {
        best = e;
        bestCost = cost;
      }
    }
    if (best == null) {
      throw new NoSuchMethodException((name == null ? "constructor" : name) + Arrays.toString(args));
    }
    return best;
  }

  static final List<Class<?>> PRIMITIVES = Arrays.asList(byte.class, short.class, char.class, int.class, long.class,
      float.class, double.class, boolean.class);
  static final List<Class<?>> BOXES = Arrays.asList(Byte.class, Short.class, Character.class, Integer.class,
      Long.class, Float.class, Double.class, Boolean.class);

  /** 0 for the same type, 1 for a supertype, 2 for a widening of a number, -1 when it does not fit. */
  static int cost(Class<?> type, Object arg) {
    if (arg == null) {
      return type.isPrimitive() ? -1 : 1;
    }
    int from = BOXES.indexOf(arg.getClass());
    int to = PRIMITIVES.indexOf(type);
    if (to >= 0) {
      if (from == to) {
        return 0;
      }
      // Each number type widens to those after it in PRIMITIVES up to double; nothing widens to char.
      boolean widens = from >= 0 && from < to && to < 7 && to != 2;
      return widens ? 2 : -1;
    }
    if (type == arg.getClass()) {
      return 0;
    }
    return type.isInstance(arg) ? 1 : -1;
  }

  /** A public method declared by a class that is not public is called through a public type that declares it. */
  static Method accessible(Method m) {
    if (Modifier.isPublic(m.getDeclaringClass().getModifiers())) {
      return m;
    }
    List<Class<?>> types = new ArrayList<>(Arrays.asList(m.getDeclaringClass().getInterfaces()));
    for (Class<?> c = m.getDeclaringClass().getSuperclass(); c != null; c = c.getSuperclass()) {
      types.add(c);
      types.addAll(Arrays.asList(c.getInterfaces()));
    }
    for (int i = 0; i < types.size(); i++) {
      Class<?> c = types.get(i);
      try {
        if (Modifier.isPublic(c.getModifiers())) {
          return c.getMethod(m.getName(), m.getParameterTypes());
        }
      } catch (NoSuchMethodException e) {
        // not declared by this type
      }
      types.addAll(Arrays.asList(c.getInterfaces()));
    }
    return m;
  }

  static boolean isValue(Class<?> type) {
    return type.isPrimitive() || BOXES.contains(type) || type == String.class;
  }

  /** A value, an array or an object reference, with the cache id last when one is given. */
  static byte[] result(Object r, Integer cacheId) throws IOException {
    List<Object> values = new ArrayList<>();
    int kind;
    if (r == null || isValue(r.getClass())) {
      values.add(r);
      kind = cacheId == null ? VALUE : VALUE_WITH_CACHE_ID;
    } else if (r.getClass().isArray()) {
      boolean plain = isValue(r.getClass().getComponentType());
      for (int i = 0; i < Array.getLength(r); i++) {
        values.add(plain ? Array.get(r, i) : new Reference(register(Array.get(r, i))));
      }
      kind = plain ? (cacheId == null ? ARRAY : MIXED_ARRAY_WITH_CACHE_ID)
          : (cacheId == null ? INSTANCE_REFERENCE_ARRAY : INSTANCE_REFERENCE_ARRAY_WITH_CACHE_ID);
    } else {
      values.add(register(r));
      kind = cacheId == null ? INSTANCE_REFERENCE : INSTANCE_REFERENCE_WITH_CACHE_ID;
    }
    if (cacheId != null) {
      values.add(cacheId);
    }
    return reply(kind, values.toArray());
  }

  /** An object id that goes on the wire as a reference, not as a string. */
  static final class Reference {
    final String oid;
    Reference(String oid) { this.oid = oid; }
  }

  static byte[] reply(int kind, Object... values) {
    try {
      ByteArrayOutputStream bytes = new ByteArrayOutputStream();
      DataOutputStream out = new DataOutputStream(bytes);
      out.writeByte(kind);
      for (Object v : values) {
        write(out, v);
      }
      return bytes.toByteArray();
    } catch (IOException e) {
      throw new IllegalStateException(e);
    }
  }

  static Object read(DataInputStream in) throws IOException {
    int tag = in.readUnsignedByte();
    switch (tag) {
      case NULL_REFERENCE: return null;
      case REFERENCE: return object(readString(in));
      case INT32: return in.readInt();
      case BOOLEAN: return in.readBoolean();
      case BYTE:
      case SBYTE: return in.readByte();
      case CHAR: return in.readChar();
      case DOUBLE: return in.readDouble();
      case SINGLE: return in.readFloat();
      case INT64: return in.readLong();
      case INT16: return in.readShort();
      case STRING: return readString(in);
      default: throw new IOException("Unknown value tag " + tag);
    }
  }

  static String readString(DataInputStream in) throws IOException {
    byte[] utf8 = new byte[in.readInt()];
    in.readFully(utf8);
    return new String(utf8, StandardCharsets.UTF_8);
  }

  static void write(DataOutputStream out, Object v) throws IOException {
    if (v == null) {
      out.writeByte(NULL_REFERENCE);
    } else if (v instanceof Reference) {
      out.writeByte(REFERENCE);
      writeString(out, ((Reference) v).oid);
    } else if (v instanceof Integer) {
      out.writeByte(INT32);
      out.writeInt((Integer) v);
    } else if (v instanceof Boolean) {
      out.writeByte(BOOLEAN);
      out.writeBoolean((Boolean) v);
    } else if (v instanceof Byte) {
      out.writeByte(SBYTE);
      out.writeByte((Byte) v);
    } else if (v instanceof Character) {
      out.writeByte(CHAR);
      out.writeChar((Character) v);
    } else if (v instanceof Double) {
      out.writeByte(DOUBLE);
      out.writeDouble((Double) v);
    } else if (v instanceof Float) {
      out.writeByte(SINGLE);
      out.writeFloat((Float) v);
    } else if (v instanceof Long) {
      out.writeByte(INT64);
      out.writeLong((Long) v);
    } else if (v instanceof Short) {
      out.writeByte(INT16);
      out.writeShort((Short) v);
    } else {
      out.writeByte(STRING);
      writeString(out, (String) v);
    }
  }

  static void writeString(DataOutputStream out, String s) throws IOException {
    byte[] utf8 = s.getBytes(StandardCharsets.UTF_8);
    out.writeInt(utf8.length);
    out.write(utf8);
  }
}
