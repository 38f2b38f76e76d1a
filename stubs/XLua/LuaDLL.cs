// Replacement for xLua's native plug-in: the Lua 5.3 C API of Debian's liblua5.3-0 through P/Invoke,
// with the few xlua_* helpers the wraps call written over it, and xLua's attributes.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        const string LIB = "liblua5.3.so.0";
        public const int LUA_REGISTRYINDEX = -1001000;
        public const int LUA_MULTRET = -1;

        /// <summary>
        /// The message luaL_error marked; the function's caller raises it on the Lua side.
        /// </summary>
        [ThreadStatic]
        internal static string pendingError;

        [DllImport(LIB)] public static extern IntPtr luaL_newstate();
        [DllImport(LIB)] public static extern void luaL_openlibs(IntPtr L);
        [DllImport(LIB)] public static extern void lua_close(IntPtr L);
        [DllImport(LIB)] public static extern int lua_gettop(IntPtr L);
        [DllImport(LIB)] public static extern void lua_settop(IntPtr L, int index);
        [DllImport(LIB)] public static extern int lua_absindex(IntPtr L, int index);
        [DllImport(LIB)] public static extern void lua_rotate(IntPtr L, int index, int n);
        [DllImport(LIB)] public static extern void lua_pushvalue(IntPtr L, int index);
        [DllImport(LIB)] public static extern LuaTypes lua_type(IntPtr L, int index);
        [DllImport(LIB)] public static extern void lua_pushnil(IntPtr L);
        [DllImport(LIB)] public static extern void lua_pushboolean(IntPtr L, int b);
        [DllImport(LIB)] public static extern void lua_pushinteger(IntPtr L, long n);
        [DllImport(LIB)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(LIB)] static extern IntPtr lua_pushlstring(IntPtr L, byte[] s, UIntPtr len);
        [DllImport(LIB)] public static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(LIB)] public static extern int lua_toboolean(IntPtr L, int index);
        [DllImport(LIB)] public static extern int lua_isinteger(IntPtr L, int index);
        [DllImport(LIB)] public static extern long lua_tointegerx(IntPtr L, int index, IntPtr isnum);
        [DllImport(LIB)] public static extern double lua_tonumberx(IntPtr L, int index, IntPtr isnum);
        [DllImport(LIB)] static extern IntPtr lua_tolstring(IntPtr L, int index, out UIntPtr len);
        [DllImport(LIB)] public static extern IntPtr lua_touserdata(IntPtr L, int index);
        [DllImport(LIB)] public static extern IntPtr lua_tothread(IntPtr L, int index);
        [DllImport(LIB)] public static extern IntPtr lua_newuserdata(IntPtr L, UIntPtr size);
        [DllImport(LIB)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(LIB)] public static extern int lua_rawget(IntPtr L, int index);
        [DllImport(LIB)] public static extern void lua_rawset(IntPtr L, int index);
        [DllImport(LIB)] public static extern int lua_rawgeti(IntPtr L, int index, long n);
        [DllImport(LIB)] public static extern void lua_rawseti(IntPtr L, int index, long n);
        [DllImport(LIB)] public static extern int lua_rawequal(IntPtr L, int index1, int index2);
        [DllImport(LIB)] public static extern int lua_setmetatable(IntPtr L, int index);
        [DllImport(LIB)] public static extern int luaL_ref(IntPtr L, int t);
        [DllImport(LIB)] static extern int luaL_loadbufferx(IntPtr L, byte[] buff, UIntPtr size, string name, string mode);
        [DllImport(LIB)] static extern int lua_pcallk(IntPtr L, int nargs, int nresults, int errfunc, IntPtr ctx, IntPtr k);

        public static void lua_pushstring(IntPtr L, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            lua_pushlstring(L, bytes, (UIntPtr)bytes.Length);
        }

        public static string lua_tostring(IntPtr L, int index)
        {
            IntPtr s = lua_tolstring(L, index, out UIntPtr length);
            return s == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(s, (int)length);
        }

        public static int luaL_loadbuffer(IntPtr L, byte[] buff, string name)
        {
            return luaL_loadbufferx(L, buff, (UIntPtr)buff.Length, name, null);
        }

        public static int lua_pcall(IntPtr L, int nargs, int nresults)
        {
            return lua_pcallk(L, nargs, nresults, 0, IntPtr.Zero, IntPtr.Zero);
        }

        public static long xlua_tointeger(IntPtr L, int index)
        {
            return lua_tointegerx(L, index, IntPtr.Zero);
        }

        public static bool xlua_is_eq_str(IntPtr L, int index, string str)
        {
            return lua_type(L, index) == LuaTypes.LUA_TSTRING && lua_tostring(L, index) == str;
        }

        /// <summary>
        /// Raises a Lua error with the message once the calling C# function returns: a longjmp
        /// out of C# frames would end the process, so the error is only marked here.
        /// </summary>
        public static int luaL_error(IntPtr L, string message)
        {
            pendingError = message;
            return 0;
        }
    }
}

namespace XLua
{
    public enum LuaTypes
    {
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
        LUA_TTHREAD = 8
    }

    public enum GenFlag
    {
        No = 0
    }

    public enum HotfixFlag
    {
        Stateless = 0
    }

    /// <summary>Marks what xLua's generator wraps for Lua; changes nothing at run time.</summary>
    public sealed class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No)
        {
        }
    }

    /// <summary>Marks delegates and types that Lua implements; changes nothing at run time.</summary>
    public sealed class CSharpCallLuaAttribute : Attribute
    {
    }

    /// <summary>Marks what may be hotfixed from Lua; changes nothing at run time.</summary>
    public sealed class HotfixAttribute : Attribute
    {
        public HotfixAttribute(HotfixFlag flag = HotfixFlag.Stateless)
        {
        }
    }

    /// <summary>Marks a static method that native code calls back; changes nothing here.</summary>
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
