// Replacement for xLua's LuaEnv, LuaTable and LuaFunction: one real Lua 5.3 state with the CS
// table through which Lua reaches the wrapped C# types, and loaders for require.
using System;
using System.Collections.Generic;
using System.Text;
using XLua.LuaDLL;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);

        /// <summary>
        /// Wraps a native function so that its false-and-message answer becomes a Lua error.
        /// </summary>
        const string WrapCode = @"
local function check(ok, ...)
    if not ok then error(..., 0) end
    return ...
end
return function(raw) return function(...) return check(raw(...)) end end";

        /// <summary>
        /// CS.<namespace>.<type> resolves wrapped types by full name; require asks the loaders.
        /// </summary>
        const string InitCode = @"
local import_type, search = ...
local function namespace(path)
    return setmetatable({}, {__index = function(t, k)
        local name = path and path .. '.' .. k or k
        local v = import_type(name) or namespace(name)
        rawset(t, k, v)
        return v
    end})
end
CS = namespace(nil)
table.insert(package.searchers, 2, search)";

        static readonly List<Action<LuaEnv, ObjectTranslator>> initers = new List<Action<LuaEnv, ObjectTranslator>>();
        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        internal IntPtr L;
        internal readonly ObjectTranslator translator;

        /// <summary>
        /// Generated code hands its wrap loaders to every new LuaEnv through this.
        /// </summary>
        public static void AddIniter(Action<LuaEnv, ObjectTranslator> initer)
        {
            initers.Add(initer);
        }

        public LuaEnv()
        {
            L = LuaAPI.luaL_newstate();
            LuaAPI.luaL_openlibs(L);
            translator = new ObjectTranslator(this);
            ObjectTranslatorPool.Instance.Add(L, translator);
            Run(WrapCode, 0, 1);
            translator.wrapRef = LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
            LuaAPI.lua_createtable(L, 0, 0);
            translator.cacheRef = LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
            LuaAPI.lua_createtable(L, 0, 0);
            translator.commonMetaRef = LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX);
            Utils.PushFunction(L, ImportType);
            Utils.PushFunction(L, Search);
            Run(InitCode, 2, 0);
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, 2);
            Global = new LuaTable(LuaAPI.luaL_ref(L, LuaAPI.LUA_REGISTRYINDEX), this);
            foreach (Action<LuaEnv, ObjectTranslator> initer in initers)
            {
                initer(this, translator);
            }
        }

        public LuaTable Global { get; private set; }

        /// <summary>
        /// Loads code, calls it with the nargs values on the stack and leaves its results there.
        /// </summary>
        void Run(string code, int nargs, int nresults, string chunkName = "chunk")
        {
            int top = LuaAPI.lua_gettop(L) - nargs;
            if (LuaAPI.luaL_loadbuffer(L, Encoding.UTF8.GetBytes(code), chunkName) == 0)
            {
                LuaAPI.lua_rotate(L, top + 1, 1);
                if (LuaAPI.lua_pcall(L, nargs, nresults) == 0)
                {
                    return;
                }
            }
            string message = LuaAPI.lua_tostring(L, -1);
            LuaAPI.lua_settop(L, top);
            throw new LuaException(message);
        }

        /// <summary>
        /// Runs a chunk and returns its results; a Lua error throws a LuaException with its message.
        /// </summary>
        public object[] DoString(string chunk, string chunkName = "chunk")
        {
            CheckAlive();
            int top = LuaAPI.lua_gettop(L);
            Run(chunk, 0, LuaAPI.LUA_MULTRET, chunkName);
            object[] results = new object[LuaAPI.lua_gettop(L) - top];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = translator.GetObject(L, top + i + 1, typeof(object));
            }
            LuaAPI.lua_settop(L, top);
            return results;
        }

        public void AddLoader(CustomLoader loader)
        {
            loaders.Add(loader);
        }

        static int ImportType(IntPtr L)
        {
            ObjectTranslatorPool.Instance.Find(L).PushClass(L, LuaAPI.lua_tostring(L, 1));
            return 1;
        }

        /// <summary>
        /// The require searcher: the first custom loader that has the module gives its chunk.
        /// </summary>
        static int Search(IntPtr L)
        {
            string name = LuaAPI.lua_tostring(L, 1);
            foreach (CustomLoader loader in ObjectTranslatorPool.Instance.Find(L).luaEnv.loaders)
            {
                string path = name;
                byte[] code = loader(ref path);
                if (code != null)
                {
                    if (LuaAPI.luaL_loadbuffer(L, code, "@" + path) != 0)
                    {
                        return LuaAPI.luaL_error(L, LuaAPI.lua_tostring(L, -1));
                    }
                    return 1;
                }
            }
            LuaAPI.lua_pushstring(L, "\n\tno custom loader has '" + name + "'");
            return 1;
        }

        internal void CheckAlive()
        {
            if (L == IntPtr.Zero)
            {
                throw new ObjectDisposedException("LuaEnv");
            }
        }

        public void Dispose()
        {
            if (L != IntPtr.Zero)
            {
                ObjectTranslatorPool.Instance.Remove(L);
                LuaAPI.lua_close(L);
                L = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// A Lua table held in the registry.
    /// </summary>
    public class LuaTable
    {
        internal readonly int reference;
        readonly LuaEnv luaEnv;

        internal LuaTable(int reference, LuaEnv luaEnv)
        {
            this.reference = reference;
            this.luaEnv = luaEnv;
        }

        public T Get<T>(string key)
        {
            luaEnv.CheckAlive();
            IntPtr L = luaEnv.L;
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, reference);
            LuaAPI.lua_pushstring(L, key);
            LuaAPI.lua_rawget(L, -2);
            object value = luaEnv.translator.GetObject(L, -1, typeof(T));
            LuaAPI.lua_settop(L, -3);
            return value == null ? default(T) : (T)value;
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            luaEnv.CheckAlive();
            IntPtr L = luaEnv.L;
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, reference);
            luaEnv.translator.Push(L, key);
            luaEnv.translator.Push(L, value);
            LuaAPI.lua_rawset(L, -3);
            LuaAPI.lua_settop(L, -2);
        }
    }

    /// <summary>
    /// A Lua function held in the registry, called from C# through a delegate.
    /// </summary>
    public class LuaFunction
    {
        readonly int reference;
        readonly LuaEnv luaEnv;

        internal LuaFunction(int reference, LuaEnv luaEnv)
        {
            this.reference = reference;
            this.luaEnv = luaEnv;
        }

        /// <summary>
        /// Calls the function; a Lua error throws a LuaException with its message.
        /// </summary>
        public object Call(object[] args, Type returnType)
        {
            luaEnv.CheckAlive();
            IntPtr L = luaEnv.L;
            int top = LuaAPI.lua_gettop(L);
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, reference);
            foreach (object arg in args)
            {
                luaEnv.translator.Push(L, arg);
            }
            if (LuaAPI.lua_pcall(L, args.Length, 1) != 0)
            {
                string message = LuaAPI.lua_tostring(L, -1);
                LuaAPI.lua_settop(L, top);
                throw new LuaException(message);
            }
            object result = returnType == typeof(void) ? null : luaEnv.translator.GetObject(L, -1, returnType);
            LuaAPI.lua_settop(L, top);
            return result;
        }
    }
}
