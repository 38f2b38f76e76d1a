/*
 * Drives a rim-light shader parameter on a UI Image. Awake builds a private material from the
 * shader with the chosen color. Enabling attaches that material and starts a coroutine that writes
 * a repeating angle value every frame; disabling detaches it and stops the loop. The material is
 * destroyed with the component.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class ControlAngleRimlight : MonoBehaviour
{
    public Color color = Color.yellow;
    public Shader shader;

    /// <summary>
    /// Length in seconds of one sweep of the angle value.
    /// </summary>
    public float Rate = 5;
    Material mat;
    float NextTime;
    float angle;
    Image image;
    void Awake()
    {
        image = transform.GetComponent<Image>();
        if (image) 
        {
           mat = new Material(shader);
           mat.SetColor("_RimLightColor", color);
             
            
        }
    }

    void OnDestroy()
    {
        Destroy(mat);
    }

    void OnDisable()
    {
        if (image)
        {
            image.material = null;
        }
        // The coroutine is stopped by name to match the string-based StartCoroutine in OnEnable; a
        // stop by name only finds coroutines started by name.
        StopCoroutine("SetAngle");
    }
    void OnEnable()
    {
        StartCoroutine("SetAngle");
    }

    IEnumerator SetAngle()
    {
        if (image)
        {
            image.material = mat;
        }
        while (true)
        {
            // The angle follows a sawtooth: on reset it is 0 and NextTime moves Rate seconds
            // ahead, and after that it falls from near 1 to 0. With Rate 5, two seconds after a
            // reset the angle is (5-2)/5 = 0.6.
            if (NextTime  <= Time.time)
            {
                NextTime = Time.time + Rate;
                angle = 0;
            }
            else
            {
                angle = (NextTime - Time.time) / Rate;
            }

            if (mat)
            {
                mat.SetFloat("_angle", angle);
            }
            yield return null;
        }
    }
}
