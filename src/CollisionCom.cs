/*
 * Relays Unity's 3D and 2D trigger and collision messages to delegate fields that other code,
 * including Lua, can assign. Unity calls each private On... method on the object carrying the
 * collider, and that method invokes the matching field with the collider or collision data. An
 * unassigned field makes its event a no-op, so callers set only the events they need. Plain
 * assignment replaces any earlier handler in that slot.
 */
using UnityEngine;
using XLua;

[LuaCallCSharp(GenFlag.No)]
public class CollisionCom : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        Debug.Log("CollisionComStart");
    }

    /// <summary>
    /// Each event has its own single delegate slot. 3D messages use these fields and 2D messages
    /// use the ...2D fields below; the two sets never share a slot.
    /// </summary>
    public TriggerDelegate triggerEnter;
    public TriggerDelegate triggerExit;
    public TriggerDelegate triggerStay;
    public CollisionDelegate collisionEnter;
    public CollisionDelegate collisionExit;
    public CollisionDelegate collisionStay;

    public TriggerDelegate2D triggerEnter2D;
    public TriggerDelegate2D triggerExit2D;
    public TriggerDelegate2D triggerStay2D;
    public CollisionDelegate2D collisionEnter2D;
    public CollisionDelegate2D collisionExit2D;
    public CollisionDelegate2D collisionStay2D;

    #region 碰撞

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The null check lets a message arrive before any handler is assigned without throwing;
        // every method below follows the same pattern.
        if (triggerEnter2D != null)
        {
            triggerEnter2D(other);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggerEnter != null)
        {
            triggerEnter(other);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (triggerExit2D != null)
        {
            triggerExit2D(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (triggerExit != null)
        {
            triggerExit(other);
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (triggerStay2D != null)
        {
            triggerStay2D(other);
        }
    }

    /// <summary>
    /// Stay messages arrive once per physics step for as long as the contact lasts, so handlers
    /// here run repeatedly.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (triggerStay != null)
        {
            triggerStay(other);
        }
    }

    private void OnCollisionEnter2D(Collision2D collisionInfo)
    {
        if (collisionEnter2D != null)
        {
            collisionEnter2D(collisionInfo);
        }
    }

    private void OnCollisionEnter(Collision collisionInfo)
    {
        if (collisionEnter != null)
        {
            collisionEnter(collisionInfo);
        }
    }

    private void OnCollisionExit2D(Collision2D collisionInfo)
    {
        if (collisionExit2D != null)
        {
            collisionExit2D(collisionInfo);
        }
    }

    private void OnCollisionExit(Collision collisionInfo)
    {
        if (collisionExit != null)
        {
            collisionExit(collisionInfo);
        }
    }

    private void OnCollisionStay2D(Collision2D collisionInfo)
    {
        if (collisionStay2D != null)
        {
            collisionStay2D(collisionInfo);
        }
    }

    private void OnCollisionStay(Collision collisionInfo)
    {
        if (collisionStay != null)
        {
            collisionStay(collisionInfo);
        }
    }

    #endregion

    /// <summary>
    /// These delegate types are marked CSharpCallLua so xLua can turn a Lua function into one of
    /// them when it is assigned to the fields above.
    /// </summary>
    [CSharpCallLua]
    public delegate void TriggerDelegate2D(Collider2D other);

    [CSharpCallLua]
    public delegate void TriggerDelegate(Collider other);

    [CSharpCallLua]
    public delegate void CollisionDelegate(Collision collisionInfo);

    [CSharpCallLua]
    public delegate void CollisionDelegate2D(Collision2D collisionInfo);
}
