/*
 * Exercises several game components inside the shared engine test harness: a batch of signed
 * commands applied to transforms and UI parts, collision and trigger messages forwarded to
 * delegates, a rim-light shader angle advanced each frame, a height-based vertex gradient,
 * web-view listener sets, and the type lists exported to Lua. The constructor routes every log
 * message into errors, so a test can assert either that nothing was logged or that a given message
 * was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests : EngineTest
{
    string errors = "";

    public ComponentTests()
    {
        // Assigning rather than adding replaces any handler set before, and the text of every log
        // type is kept, not only errors.
        Application.logMessageReceived = (text, trace, type) => errors += text;
    }

    [Fact]
    public void BatchDealAppliesEverySignInOrder()
    {
        Transform root = new GameObject("root").transform;
        GameObject a = new GameObject("a", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Canvas), typeof(Renderer));
        GameObject b = new GameObject("b", typeof(RectTransform));
        GameObject c = new GameObject("c");
        RectTransform ra = (RectTransform)a.transform;
        Sprite sprite = Sprite.Create(null, new Rect(), Vector2.zero);
        BatchProcessSystem batch = new GameObject("batch").AddComponent<BatchProcessSystem>();
        // Creating the component must register it as the static ins before BatchDeal is used.
        Assert.Same(batch, BatchProcessSystem.ins);

        // Entries run in array order. The three parentings give root the children b, a, c. a's
        // set_sibling with true moves it first (a, b, c). The unknown sign is logged and skipped.
        // b's set_sibling with false moves it last, leaving a, c, b.
        batch.BatchDeal(new[]
        {
            new BatchParam { sign = "set_parent_rt", targetRt = (RectTransform)b.transform, parent = root },
            new BatchParam { sign = "set_parent_rt", targetRt = ra, parent = root },
            new BatchParam { sign = "set_parent_tr", targetTr = c.transform, parent = root },
            new BatchParam { sign = "set_sibling", targetRt = ra, booleanValue = true },
            new BatchParam { sign = "wrong" },
            new BatchParam { sign = "set_sibling", targetRt = (RectTransform)b.transform, booleanValue = false },
            new BatchParam { sign = "local_pos", targetTr = c.transform, x = 1, y = 2, z = 3 },
            new BatchParam { sign = "scale", targetTr = c.transform, x = 2, y = 2, z = 2 },
            new BatchParam { sign = "anchored_pos", targetRt = (RectTransform)b.transform, x = 4 },
            new BatchParam { sign = "active", targetGo = c, booleanValue = false },
            new BatchParam { sign = "sprite", image = a.GetComponent<Image>(), sprite = sprite },
            new BatchParam { sign = "cg_alpha", cg = a.GetComponent<CanvasGroup>(), alpha = 0.5f },
            new BatchParam { sign = "img_color", image = a.GetComponent<Image>(), color = Color.black },
            new BatchParam { sign = "renderer_sort", renderer = a.GetComponent<Renderer>(), intValue = 3 },
            new BatchParam { sign = "canvas_sort", canvas = a.GetComponent<Canvas>(), intValue = 4 },
            new BatchParam { sign = "anchor_pivot", targetRt = ra, anchorMin = new Vector2(0, 1), anchorMax = new Vector2(1, 1), pivot = new Vector2(0.5f, 0), x = 7 },
        });

        Assert.Equal(new[] { "a", "c", "b" }, new[] { 0, 1, 2 }.Select(i => root.GetChild(i).name));
        Assert.Equal((1f, 2f, 3f, 2f), (c.transform.localPosition.x, c.transform.localPosition.y, c.transform.localPosition.z, c.transform.localScale.y));
        Assert.Equal(4f, ((RectTransform)b.transform).anchoredPosition3D.x);
        Assert.False(c.activeSelf);
        Assert.Same(sprite, a.GetComponent<Image>().sprite);
        Assert.Equal(0.5f, a.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(Color.black, a.GetComponent<Image>().color);
        Assert.Equal((3, 4), (a.GetComponent<Renderer>().sortingOrder, a.GetComponent<Canvas>().sortingOrder));
        // anchor_pivot also applies x as the anchored x position, which the last value checks.
        Assert.Equal((0f, 1f, 1f, 0.5f, 7f), (ra.anchorMin.x, ra.anchorMin.y, ra.anchorMax.x, ra.pivot.x, ra.anchoredPosition3D.x));
        // The unknown sign reaches the log, yet every later entry was still applied, as the
        // asserts above show.
        Assert.Contains("未识别的标记wrong", errors);
    }

    [Fact]
    public void CollisionComHandsEachMessageToItsDelegate()
    {
        GameObject go = new GameObject("body");
        CollisionCom com = go.AddComponent<CollisionCom>();
        string[] messages = { "OnTriggerEnter", "OnTriggerExit", "OnTriggerStay", "OnCollisionEnter", "OnCollisionExit", "OnCollisionStay" };
        // Twelve names: the six 3D messages, followed by the same six with 2D appended.
        messages = messages.Concat(messages.Select(m => m + "2D")).ToArray();
        Dictionary<string, object> args = new Dictionary<string, object>
        {
            ["OnTrigger"] = new GameObject("c").AddComponent<Collider>(), ["OnCollision"] = new Collision(),
            ["OnTrigger2D"] = new GameObject("c").AddComponent<Collider2D>(), ["OnCollision2D"] = new Collision2D()
        };
        // Strips the phase word to find each message's argument. For example, OnTriggerEnter2D
        // becomes OnTrigger2D and gets a Collider2D, and OnCollisionStay gets a Collision.
        Func<string, object> arg = m => args[m.Replace("Enter", "").Replace("Exit", "").Replace("Stay", "")];
        foreach (string message in messages)
        {
            go.SendMessage(message, arg(message));
        }
        // With no delegates assigned, all twelve messages must be handled without any log output.
        Assert.Equal("", errors);

        List<(string, object)> heard = new List<(string, object)>();
        com.triggerEnter = o => heard.Add(("triggerEnter", o));
        com.triggerExit = o => heard.Add(("triggerExit", o));
        com.triggerStay = o => heard.Add(("triggerStay", o));
        com.collisionEnter = o => heard.Add(("collisionEnter", o));
        com.collisionExit = o => heard.Add(("collisionExit", o));
        com.collisionStay = o => heard.Add(("collisionStay", o));
        com.triggerEnter2D = o => heard.Add(("triggerEnter2D", o));
        com.triggerExit2D = o => heard.Add(("triggerExit2D", o));
        com.triggerStay2D = o => heard.Add(("triggerStay2D", o));
        com.collisionEnter2D = o => heard.Add(("collisionEnter2D", o));
        com.collisionExit2D = o => heard.Add(("collisionExit2D", o));
        com.collisionStay2D = o => heard.Add(("collisionStay2D", o));
        foreach (string message in messages)
        {
            go.SendMessage(message, arg(message));
        }
        // Expected delegate names come from dropping "On" and lower-casing the next letter:
        // OnCollisionStay2D gives 'c' + "ollisionStay2D", that is collisionStay2D. Each delegate
        // must receive its own argument, in send order.
        Assert.Equal(messages.Select(m => (char.ToLower(m[2]) + m.Substring(3), arg(m))), heard);
    }

    [Fact]
    public void RimlightSweepsWhileEnabled()
    {
        // Half-second frames replace the harness default of 1/30 s.
        Time.deltaTime = 0.5f;
        GameObject go = new GameObject("rim");
        Image image = go.AddComponent<Image>();
        ControlAngleRimlight rim = go.AddComponent<ControlAngleRimlight>();
        Material material = image.material;
        // Adding the component already gave the image a material carrying the yellow rim colour.
        // That same material object is kept here so it can still be read after the image loses it.
        Assert.Equal(Color.yellow, material.GetColor("_RimLightColor"));
        List<double> angles = new List<double>();
        for (int i = 0; i < 12; i++)
        {
            Engine.RunFrame();
            angles.Add(Math.Round(material.GetFloat("_angle"), 2));
        }
        // Rounded to two places to absorb float error, the samples fall by 0.1 per frame and wrap
        // from 0 to 0.9.
        Assert.Equal(new[] { 0, 0.9, 0.8, 0.7, 0.6, 0.5, 0.4, 0.3, 0.2, 0.1, 0, 0.9 }, angles);

        rim.enabled = false;
        Engine.RunFrame();
        // Disabling removes the material from the image, and the extra frame leaves the angle at
        // its last value, 0.9.
        Assert.Null(image.material);
        Assert.Equal(0.9, Math.Round(material.GetFloat("_angle"), 2));
    }

    [Fact]
    public void GradientColoursVerticesByHeight()
    {
        GameObject go = new GameObject("text", typeof(Text));
        Gradient gradient = go.AddComponent<Gradient>();
        // Builds four vertices at heights 0, 1, 5 and 8, all with colour 9, runs them through the
        // gradient with the given center and returns the modified mesh.
        Func<float, VertexHelper> mesh = center =>
        {
            gradient.center = center;
            VertexHelper vh = new VertexHelper();
            foreach (float y in new[] { 0f, 1f, 5f, 8f })
            {
                vh.AddVert(new UIVertex { position = new Vector3(0, y, 0), color = new Color32(9, 9, 9, 9) });
            }
            gradient.ModifyMesh(vh);
            return vh;
        };
        Func<VertexHelper, IEnumerable<byte>> reds = vh => Enumerable.Range(0, vh.currentVertCount).Select(i =>
        {
            UIVertex v = new UIVertex();
            vh.PopulateUIVertex(ref v, i);
            return v.color.r;
        });
        // Over the 0–8 height span these vertices sit at 0, 0.125, 0.625 and 1. With center 0.25
        // their reds are 0, 63, 191 and 255, while center 0 turns every vertex to 0 and center 1
        // turns every vertex to 255.
        Assert.Equal(new byte[] { 0, 63, 191, 255 }, reds(mesh(0.25f)));
        Assert.Equal(new byte[] { 0, 0, 0, 0 }, reds(mesh(0f)));
        Assert.Equal(new byte[] { 255, 255, 255, 255 }, reds(mesh(1f)));
        gradient.enabled = false;
        // A disabled gradient must leave the vertex colours as given.
        Assert.Equal(new byte[] { 9, 9, 9, 9 }, reds(mesh(0.25f)));
        gradient.enabled = true;
        // A mesh with no vertices must pass through without an exception.
        gradient.ModifyMesh(new VertexHelper());
    }

    [Fact]
    public void WebViewListenersAreAddedAndRemovedTogether()
    {
        CustomUniWebView web = new GameObject("web").AddComponent<CustomUniWebView>();
        string page = Path.Combine(Temp(), "page.html");
        File.WriteAllText(page, "<html></html>");
        List<string> heard = new List<string>();
        // The same delegate added twice is expected to fire twice, so the Add methods keep
        // duplicates.
        UniWebView.PageStartedDelegate twice = (v, url) => heard.Add("twice");
        web.AddPageStartedListener((v, url) => heard.Add("started"));
        web.AddPageStartedListener(twice);
        web.AddPageStartedListener(twice);
        web.OnPageStarted += (v, url) => heard.Add("direct");
        web.AddPageFinishedListener((v, code, url) => heard.Add("finished " + code));
        web.AddPageErrReceivedListener((v, code, message) => heard.Add("error"));
        web.AddMessageReceivedListener((v, message) => heard.Add("message " + web.GetValueByKey(message, "id")));
        web.AddShouldCloseListener(v => { heard.Add("close"); return true; });
        web.AddKeyCodeReceivedListener((v, key) => heard.Add("key " + key));
        web.AddOrientationChangedListener((v, orientation) => heard.Add("turn " + orientation));
        Action fire = () =>
        {
            // The loads cover a page that exists, a file that does not, and a uniwebview link,
            // whose query value is read back URL-decoded as "a b".
            web.Load("file://" + page);
            web.Load("file:///none");
            web.Load("uniwebview://pay?id=a%20b");
            // Key 4 is expected to reach the key listener and then the should-close listener, in
            // that order.
            web.PressKey(4);
            web.SetOrientation(ScreenOrientation.LandscapeLeft);
        };
        fire();
        // The missing file still raises started but gives error instead of finished, and the
        // uniwebview link raises only message.
        Assert.Equal(new[] { "started", "twice", "twice", "direct", "finished 200", "started", "twice", "twice", "direct", "error",
            "message a b", "key 4", "close", "turn LandscapeLeft" }, heard);

        heard.Clear();
        // Each RemoveAll clears only what the matching Add method registered. The handler
        // subscribed directly to OnPageStarted still fires once per page load, twice in all.
        web.RemoveAllStartedListener();
        web.RemoveAllPageFinishedListener();
        web.RemoveAllPageErrReceivedListener();
        web.RemoveAllMessageReceivedListener();
        web.RemoveAllShouldCloseListener();
        web.RemoveAllKeyCodeReceivedListener();
        web.RemoveAllOrientationChangedListener();
        fire();
        Assert.Equal(new[] { "direct", "direct" }, heard);

        string id = web.GenUUID();
        // GenUUID gives 32 lowercase hex digits with no dashes, and a new value on each call.
        Assert.Matches("^[0-9a-f]{32}$", id);
        Assert.NotEqual(id, web.GenUUID());
    }

    [Fact]
    public void DotweenExportListsTypesForLua()
    {
        Assert.Equal(new[] { typeof(TweenCallback) }, DotweenExport.CSharpCallLua);
        // Assert.Subset takes the superset first, so all four listed types must be among
        // LuaCallCSharp, which may hold more.
        Assert.Subset(DotweenExport.LuaCallCSharp.ToHashSet(),
            new HashSet<Type> { typeof(TweenCallback), typeof(DOTweenSettings), typeof(DOTweenSettings.SettingsLocation), typeof(UpdateNotice) });
        Assert.Empty(DotweenExport.LuaCallCSharp2);
    }
}
