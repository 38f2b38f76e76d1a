/*
 * Lists types for xLua's code generation. TweenCallback is registered so Lua functions can be
 * converted to it, and every exported type of the DOTween and DOTween46 assemblies is exposed to
 * Lua. Each assembly is loaded by name every time its property is read.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Reflection;
using XLua;

public static class DotweenExport
{
    [CSharpCallLua]
    public static List<Type> CSharpCallLua = new List<Type>() { typeof(TweenCallback) };

    [LuaCallCSharp(XLua.GenFlag.No)]
    public static IEnumerable<Type> LuaCallCSharp
    {
        get { return Assembly.Load("DOTween").GetExportedTypes(); }
    }

    [LuaCallCSharp(XLua.GenFlag.No)]
    public static IEnumerable<Type> LuaCallCSharp2
    {
        get { return Assembly.Load("DOTween46").GetExportedTypes(); }
    }

}
