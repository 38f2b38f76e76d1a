/*
 * Exposes TouchEventCom to Lua scripts through xLua: __Register fills a Lua state's tables so that
 * scripts get 18 instance methods and a callable class that constructs new objects. Every instance
 * callback takes the same path: find the ObjectTranslator bound to the state, read the
 * TouchEventCom receiver from stack slot 1, convert slot 2 into a C# value, call the same-named
 * TouchEventCom method and report how many Lua results were pushed. The eight On* entries let Lua
 * feed a PointerEventData into the component's handlers directly. The ten Add*Listener entries
 * turn a Lua function into a UnityAction<PointerEventData> and hand it to the component. Nothing
 * is stored in this class; the per-state translator is the only link between Lua values and C#
 * objects, and each C# exception is rethrown as a Lua error.
 */
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Holds only static callbacks and the registration routine, so it has no per-instance state
    /// and never needs constructing.
    /// </summary>
    public class TouchEventComWrap
	{
		/// <summary>
		/// Builds the Lua-side view of TouchEventCom for state L, so it must run on a state before
		/// any script there touches these names. The object part is bracketed by
		/// BeginObjectRegister and EndObjectRegister, the class part by BeginClassRegister and
		/// EndClassRegister, and each RegisterFunc call has to sit inside the object bracket.
		/// </summary>
		public static void __Register(RealStatePtr L)
		{
			// The translator is the per-state object that maps between Lua values and C#
			// references; every callback below looks it up again from L instead of caching it.
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			System.Type type = typeof(TouchEventCom);
			// The 18 passed here equals the number of RegisterFunc calls that follow (8 On* plus
			// 10 Add*Listener). Keep the two in step when adding or removing an entry.
			Utils.BeginObjectRegister(type, L, translator, 0, 18, 0, 0, -1);
			
			
			// Each RegisterFunc stores a callback under a Lua name in stack slot -3 of the tables
			// set up by BeginObjectRegister. A script calling obj:OnBeginDrag(data) then lands in
			// _m_OnBeginDrag with obj in slot 1 and data in slot 2.
			Utils.RegisterFunc(L, -3, "OnBeginDrag", _m_OnBeginDrag);
			Utils.RegisterFunc(L, -3, "OnDrag", _m_OnDrag);
			Utils.RegisterFunc(L, -3, "OnEndDrag", _m_OnEndDrag);
			Utils.RegisterFunc(L, -3, "OnPointerClick", _m_OnPointerClick);
			Utils.RegisterFunc(L, -3, "OnPointerDown", _m_OnPointerDown);
			Utils.RegisterFunc(L, -3, "OnPointerEnter", _m_OnPointerEnter);
			Utils.RegisterFunc(L, -3, "OnPointerUp", _m_OnPointerUp);
			Utils.RegisterFunc(L, -3, "OnPointerExit", _m_OnPointerExit);
			// From here on the entries take a Lua function rather than event data, so scripts can
			// subscribe to the component's pointer events.
			Utils.RegisterFunc(L, -3, "AddDragBeginListener", _m_AddDragBeginListener);
			Utils.RegisterFunc(L, -3, "AddDragEndListener", _m_AddDragEndListener);
			Utils.RegisterFunc(L, -3, "AddDragListener", _m_AddDragListener);
			Utils.RegisterFunc(L, -3, "AddClickBeginListener", _m_AddClickBeginListener);
			Utils.RegisterFunc(L, -3, "AddClickEndListener", _m_AddClickEndListener);
			Utils.RegisterFunc(L, -3, "AddClickListener", _m_AddClickListener);
			Utils.RegisterFunc(L, -3, "AddPointerEnterListener", _m_AddPointerEnterListener);
			Utils.RegisterFunc(L, -3, "AddPointerUpListener", _m_AddPointerUpListener);
			Utils.RegisterFunc(L, -3, "AddPointerDownListener", _m_AddPointerDownListener);
			Utils.RegisterFunc(L, -3, "AddPointerExitListener", _m_AddPointerExitListener);
			
			
			// Every optional hook is null, so no custom index or new-index handlers are added;
			// lookups resolve only to the methods registered above.
			Utils.EndObjectRegister(type, L, translator, null, null,
			    null, null, null);

			// Hooks __CreateInstance up as the call handler of the class table; nothing is
			// registered between this and EndClassRegister, so no static members are exposed.
			Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
			
			
			Utils.EndClassRegister(type, L, translator);
		}
		
		
		/// <summary>
		/// Lua calls this when a script invokes the TouchEventCom class. Only one shape is
		/// accepted: exactly one value on the Lua stack. Any other count skips the block and
		/// reaches the "invalid arguments" error at the end.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CreateInstance(RealStatePtr L)
        {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
				// With a stack height of 2 or more, this test fails and no object is created, so
				// extra arguments are an error rather than being ignored.
				if(LuaAPI.lua_gettop(L) == 1)
				{
					
					// The new object is pushed back through the translator, which gives Lua a
					// reference it can use with the instance methods registered above.
					TouchEventCom gen_ret = new TouchEventCom();
					translator.Push(L, gen_ret);
                    
					// Returning 1 tells Lua that one result, the new object, is on the stack.
					return 1;
				}
				
			} catch(System.Exception gen_e) {
				// A C# exception thrown while constructing or pushing becomes a Lua error carrying
				// the exception text after the "c# exception:" prefix; the int return only
				// satisfies the callback signature.
				return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
			}
			
            // Reached only when the stack height check fails, so a call with the wrong argument
            // count surfaces in Lua with this message.
            return LuaAPI.luaL_error(L, "invalid arguments to TouchEventCom constructor!");
        }
		
		/// <summary>
		/// Lets a script invoke the component's begin-drag handler directly with a PointerEventData
		/// it already holds, e.g. one received by a listener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnBeginDrag(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    // The cast throws InvalidCastException if slot 1 holds some other C# object; the
			    // catch below turns that into a Lua error. If no object is found, the cast yields
			    // null and the method call below throws instead.
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                // GetObject converts slot 2 to PointerEventData; the cast rejects any value it
                // returns that is not one.
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnBeginDrag( pCurrentEventData );
			    // Zero results: the handler's effect is on the component, and nothing is pushed
			    // back to Lua.
			    return 0;
		    } catch (System.Exception gen_e) {
			    // Same conversion as in every callback here, so a failure inside the handler
			    // itself also reaches the script as a Lua error and not as a raw managed
			    // exception.
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Same pattern as _m_OnBeginDrag, forwarding slot 2 to the component's drag handler.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnDrag(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnDrag( pCurrentEventData );
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Forwards slot 2 to the end-of-drag handler, with the same receiver and argument rules as
		/// the other On* callbacks.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnEndDrag(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnEndDrag( pCurrentEventData );
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Forwards a click; the only difference from the other On* callbacks is the TouchEventCom
		/// method invoked.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnPointerClick(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnPointerClick( pCurrentEventData );
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Forwards a pointer-down event from slot 2 to the component.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnPointerDown(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnPointerDown( pCurrentEventData );
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Forwards a pointer-enter event from slot 2 to the component.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnPointerEnter(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnPointerEnter( pCurrentEventData );
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Forwards a pointer-up event from slot 2 to the component.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnPointerUp(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnPointerUp( pCurrentEventData );
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Last of the eight On* forwarders; it invokes the component's pointer-exit handler.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_OnPointerExit(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData pCurrentEventData = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                
                gen_to_be_invoked.OnPointerExit( pCurrentEventData );
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Subscribes a Lua function to the component's begin-drag notifications. Slot 2 must hold
		/// something the translator can wrap as a UnityAction&lt;PointerEventData&gt;; the callback
		/// never checks the delegate for null.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddDragBeginListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                // GetDelegate wraps the Lua function in slot 2 as a C# delegate, so when the
                // component later raises the event it ends up running script code with the event
                // data as its argument.
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> onBeginDrag = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddDragBeginListener( onBeginDrag );
                
                
                
			    // The Add*Listener callbacks return nothing to Lua, so a script gets no handle it
			    // could use to unsubscribe.
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddDragEndListener; the conversion and
		/// error path match _m_AddDragBeginListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddDragEndListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> onDrag = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddDragEndListener( onDrag );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddDragListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddDragListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> onDrag = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddDragListener( onDrag );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddClickBeginListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddClickBeginListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> onBeginDrag = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddClickBeginListener( onBeginDrag );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddClickEndListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddClickEndListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> onDrag = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddClickEndListener( onDrag );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddClickListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddClickListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> onClick = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddClickListener( onClick );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddPointerEnterListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddPointerEnterListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> enter = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddPointerEnterListener( enter );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddPointerUpListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddPointerUpListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> up = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddPointerUpListener( up );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Passes the wrapped Lua function in slot 2 to AddPointerDownListener, using the same
		/// two-slot layout as the other listener callbacks.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddPointerDownListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> up = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddPointerDownListener( up );
                
                
                
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		/// <summary>
		/// Last of the ten listener callbacks; it passes the wrapped Lua function in slot 2 to
		/// AddPointerExitListener.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _m_AddPointerExitListener(RealStatePtr L)
        {
		    try {
            
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    TouchEventCom gen_to_be_invoked = (TouchEventCom)translator.FastGetCSObj(L, 1);
                // As in every listener callback, a value in slot 2 that cannot become this
                // delegate type throws, and the catch below reports it to Lua.
                UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> exit = translator.GetDelegate<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>(L, 2);
                
                gen_to_be_invoked.AddPointerExitListener( exit );
                
                
                
			    // Zero results, matching the other listener callbacks.
			    return 0;
		    } catch (System.Exception gen_e) {
			    return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
		    }
        }
        
		
		
		
		
    }
}
