// Replacement for xLua's object translator and registration helpers: C# objects as Lua userdata,
// Lua values back as C# objects, and the tables that the generated wraps fill.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using XLua.LuaDLL;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public class ObjectTranslatorPool
    {
        readonly Dictionary<IntPtr, ObjectTranslator> translators = new Dictionary<IntPtr, ObjectTranslator>();

        public static ObjectTranslatorPool Instance { get; } = new ObjectTranslatorPool();

        internal void Add(IntPtr L, ObjectTranslator translator)
        {
            translators[L] = translator;
        }

        internal void Remove(IntPtr L)
        {
            translators.Remove(L);
        }

        /// <summary>
        /// The translator of the state that L, or the thread L runs in, belongs to.
        /// </summary>
        public ObjectTranslator Find(IntPtr L)
        {
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, 1);
            IntPtr main = LuaAPI.lua_tothread(L, -1);
            LuaAPI.lua_settop(L, -2);
            return translators[main];
        }
    }

    public class ObjectTranslator
    {
        /// <summary>
        /// The same object, or the same enum value, always maps to the same userdata.
        /// </summary>
        sealed class Identity : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b)
            {
                return a is Enum ? a.Equals(b) : ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return o is Enum ? o.GetHashCode() : RuntimeHelpers.GetHashCode(o);
            }
        }

        internal readonly LuaEnv luaEnv;
        internal int wrapRef;
        internal int cacheRef;
        internal int commonMetaRef;
        readonly List<object> objects = new List<object>();
        readonly Dictionary<object, int> indexes = new Dictionary<object, int>(new Identity());
        readonly Dictionary<Type, Action<IntPtr>> loaders = new Dictionary<Type, Action<IntPtr>>();
        readonly HashSet<Type> loaded = new HashSet<Type>();
        internal readonly Dictionary<Type, int> metas = new Dictionary<Type, int>();
        internal readonly Dictionary<Type, int> classes = new Dictionary<Type, int>();

        internal ObjectTranslator(LuaEnv luaEnv)
        {
            this.luaEnv = luaEnv;
        }

        /// <summary>
        /// Hands over a type's wrap loader; it runs when Lua first reaches the type.
        /// </summary>
        public void DelayWrapLoader(Type type, Action<IntPtr> loader)
        {
            loaders[type] = loader;
        }

        void Load(IntPtr L, Type type)
        {
            if (loaders.ContainsKey(type) && loaded.Add(type))
            {
                loaders[type](L);
            }
        }

        /// <summary>
        /// Pushes the class table of the wrapped type with this full name, or nil.
        /// </summary>
        internal void PushClass(IntPtr L, string name)
        {
            Type type = loaders.Keys.FirstOrDefault(t => t.FullName.Replace('+', '.') == name);
            if (type == null)
            {
                LuaAPI.lua_pushnil(L);
                return;
            }
            Load(L, type);
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, classes[type]);
        }

        public void Push(IntPtr L, object o)
        {
            if (o == null)
            {
                LuaAPI.lua_pushnil(L);
            }
            else if (o is string s)
            {
                LuaAPI.lua_pushstring(L, s);
            }
            else if (o is bool b)
            {
                LuaAPI.lua_pushboolean(L, b ? 1 : 0);
            }
            else if (o is float || o is double)
            {
                LuaAPI.lua_pushnumber(L, Convert.ToDouble(o));
            }
            else if (o.GetType().IsPrimitive)
            {
                LuaAPI.lua_pushinteger(L, Convert.ToInt64(o));
            }
            else if (o is LuaTable table)
            {
                LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, table.reference);
            }
            else
            {
                PushObject(L, o);
            }
        }

        void PushObject(IntPtr L, object o)
        {
            Load(L, o.GetType());
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, cacheRef);
            if (indexes.TryGetValue(o, out int index))
            {
                LuaAPI.lua_rawgeti(L, -1, index);
            }
            else
            {
                index = objects.Count;
                objects.Add(o);
                indexes[o] = index;
                Marshal.WriteInt32(LuaAPI.lua_newuserdata(L, (UIntPtr)4), index);
                LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, metas.TryGetValue(o.GetType(), out int meta) ? meta : commonMetaRef);
                LuaAPI.lua_setmetatable(L, -2);
                LuaAPI.lua_pushvalue(L, -1);
                LuaAPI.lua_rawseti(L, -3, index);
            }
            LuaAPI.lua_rotate(L, -2, -1);
            LuaAPI.lua_settop(L, -2);
        }

        /// <summary>
        /// The C# object of a userdata that this translator pushed; null for anything else.
        /// </summary>
        public object FastGetCSObj(IntPtr L, int index)
        {
            if (LuaAPI.lua_type(L, index) != LuaTypes.LUA_TUSERDATA)
            {
                return null;
            }
            index = LuaAPI.lua_absindex(L, index);
            int i = Marshal.ReadInt32(LuaAPI.lua_touserdata(L, index));
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, cacheRef);
            LuaAPI.lua_rawgeti(L, -1, i);
            bool ours = LuaAPI.lua_rawequal(L, -1, index) != 0;
            LuaAPI.lua_settop(L, -3);
            return ours ? objects[i] : null;
        }

        /// <summary>
        /// A Lua value as C#: numbers converted to the type asked for, tables as LuaTable.
        /// </summary>
        public object GetObject(IntPtr L, int index, Type type)
        {
            switch (LuaAPI.lua_type(L, index))
            {
                case LuaTypes.LUA_TBOOLEAN:
                    return LuaAPI.lua_toboolean(L, index) != 0;
                case LuaTypes.LUA_TNUMBER:
                    if (type == typeof(string))
                    {
                        return LuaAPI.lua_tostring(L, index);
                    }
                    if (type.IsEnum)
                    {
                        return Enum.ToObject(type, LuaAPI.xlua_tointeger(L, index));
                    }
                    if (type.IsPrimitive)
                    {
                        return Convert.ChangeType(LuaAPI.lua_tonumberx(L, index, IntPtr.Zero), type);
                    }
                    return LuaAPI.lua_isinteger(L, index) != 0 ? (object)LuaAPI.xlua_tointeger(L, index) : LuaAPI.lua_tonumberx(L, index, IntPtr.Zero);
                case LuaTypes.LUA_TSTRING:
                    return LuaAPI.lua_tostring(L, index);
                case LuaTypes.LUA_TUSERDATA:
                    return FastGetCSObj(L, index);
                case LuaTypes.LUA_TTABLE:
                    LuaAPI.lua_pushvalue(L, index);
                    return new LuaTable(LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX), luaEnv);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A Lua function as a delegate of type T that calls it with the delegate's arguments.
        /// </summary>
        public T GetDelegate<T>(IntPtr L, int index) where T : class
        {
            LuaTypes type = LuaAPI.lua_type(L, index);
            if (type == LuaTypes.LUA_TNIL)
            {
                return null;
            }
            if (type != LuaTypes.LUA_TFUNCTION)
            {
                throw new InvalidCastException("a function expected, got " + type);
            }
            LuaAPI.lua_pushvalue(L, index);
            LuaFunction function = new LuaFunction(LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX), luaEnv);
            System.Reflection.MethodInfo invoke = typeof(T).GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Expression call = Expression.Call(Expression.Constant(function), typeof(LuaFunction).GetMethod("Call"),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))),
                Expression.Constant(invoke.ReturnType));
            Expression body = invoke.ReturnType == typeof(void) ? call : Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda<T>(body, parameters).Compile();
        }
    }

    /// <summary>
    /// The registration calls of xLua's generated wraps.
    /// </summary>
    public static class Utils
    {
        /// <summary>Where BeginClassRegister leaves the class table.</summary>
        public const int CLS_IDX = -4;

        static readonly List<lua_CSFunction> functions = new List<lua_CSFunction>();

        /// <summary>
        /// Pushes a Lua function that calls fn and raises on the Lua side the error fn marked.
        /// </summary>
        internal static unsafe void PushFunction(IntPtr L, lua_CSFunction fn)
        {
            functions.Add(fn);
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, ObjectTranslatorPool.Instance.Find(L).wrapRef);
            LuaAPI.lua_pushinteger(L, functions.Count - 1);
            LuaAPI.lua_pushcclosure(L, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, int>)&Call, 1);
            LuaAPI.lua_pcall(L, 1, 1);
        }

        /// <summary>
        /// The one native entry: returns true and fn's results, or false and the error message.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static int Call(IntPtr L)
        {
            int results = 0;
            string error;
            try
            {
                LuaAPI.pendingError = null;
                results = functions[(int)LuaAPI.xlua_tointeger(L, LuaAPI.LUA_REGISTRYINDEX - 1)](L);
                error = LuaAPI.pendingError;
            }
            catch (Exception e)
            {
                error = "c# exception:" + e;
            }
            LuaAPI.pendingError = null;
            if (error != null)
            {
                LuaAPI.lua_settop(L, 0);
                LuaAPI.lua_pushboolean(L, 0);
                LuaAPI.lua_pushstring(L, error);
                return 2;
            }
            LuaAPI.lua_pushboolean(L, 1);
            LuaAPI.lua_rotate(L, -results - 1, 1);
            return results + 1;
        }

        /// <summary>
        /// Leaves the type's metatable, method, getter and setter tables on the stack (-4 to -1).
        /// </summary>
        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count, int method_count,
            int getter_count, int setter_count, int type_id = -1)
        {
            // Only the four tables are made here, and type, translator and type_id are ignored,
            // unlike xLua, which reuses or creates the type's named metatable and puts __gc and
            // __tostring on it.
            LuaAPI.lua_createtable(L, 0, meta_count + 1);
            LuaAPI.lua_createtable(L, 0, method_count);
            LuaAPI.lua_createtable(L, 0, getter_count);
            LuaAPI.lua_createtable(L, 0, setter_count);
        }

        /// <summary>
        /// Makes the method table the instances' __index and keeps the metatable for the type.
        /// </summary>
        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer,
            lua_CSFunction csNewIndexer, Type base_type, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
        {
            // Getters, setters, indexers and base type are all ignored, so __index is just the
            // method table and no __newindex is set, unlike xLua, which builds both from them.
            int meta = LuaAPI.lua_absindex(L, -4);
            LuaAPI.lua_pushstring(L, "__index");
            LuaAPI.lua_pushvalue(L, meta + 1);
            LuaAPI.lua_rawset(L, meta);
            LuaAPI.lua_pushvalue(L, meta);
            translator.metas[type] = LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
            LuaAPI.lua_settop(L, -5);
        }

        /// <summary>
        /// Leaves the class table, its metatable, getter and setter tables on the stack; calling
        /// the class table runs creator.
        /// </summary>
        public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int class_field_count,
            int static_getter_count, int static_setter_count)
        {
            LuaAPI.lua_createtable(L, 0, class_field_count);
            LuaAPI.lua_createtable(L, 0, 1);
            if (creator != null)
            {
                LuaAPI.lua_pushstring(L, "__call");
                PushFunction(L, creator);
                LuaAPI.lua_rawset(L, -3);
            }
            LuaAPI.lua_createtable(L, 0, static_getter_count);
            LuaAPI.lua_createtable(L, 0, static_setter_count);
        }

        public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction func)
        {
            idx = LuaAPI.lua_absindex(L, idx);
            LuaAPI.lua_pushstring(L, name);
            PushFunction(L, func);
            LuaAPI.lua_rawset(L, idx);
        }

        public static void RegisterObject(IntPtr L, ObjectTranslator translator, int idx, string name, object obj)
        {
            idx = LuaAPI.lua_absindex(L, idx);
            LuaAPI.lua_pushstring(L, name);
            translator.Push(L, obj);
            LuaAPI.lua_rawset(L, idx);
        }

        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
            // The static getter and setter tables are discarded and the class is only kept by
            // reference, unlike xLua, which builds static __index and __newindex from them and
            // places the class under its CS namespace.
            int cls = LuaAPI.lua_absindex(L, CLS_IDX);
            LuaAPI.lua_pushvalue(L, cls + 1);
            LuaAPI.lua_setmetatable(L, cls);
            LuaAPI.lua_pushvalue(L, cls);
            translator.classes[type] = LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
            LuaAPI.lua_settop(L, -5);
        }
    }
}
