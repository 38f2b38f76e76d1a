/*
 * Drives the two-button notice dialog. Awake caches the title, content and button children by
 * their path names, and ShowTwoBtnTip fills them, rebinds both buttons and activates the object. A
 * child missing under those names makes Awake throw.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The notice dialog of the start: a title, a message and two buttons. A press hides the tip and
/// then runs that button's action.
/// </summary>
public class UINoticeTip : MonoBehaviour
{
    Text txtTitle;
    Text txtContent;
    Text txtLeft;
    Text txtRight;
    Button btnLeft;
    Button btnRight;

    void Awake()
    {
        txtTitle = transform.Find("Title").GetComponent<Text>();
        txtContent = transform.Find("Content").GetComponent<Text>();
        btnLeft = transform.Find("LeftButton").GetComponent<Button>();
        btnRight = transform.Find("RightButton").GetComponent<Button>();
        txtLeft = transform.Find("LeftButton/Text").GetComponent<Text>();
        txtRight = transform.Find("RightButton/Text").GetComponent<Text>();
    }

    public void ShowTwoBtnTip(string title, string content, string leftText, string rightText, UnityAction leftAction, UnityAction rightAction)
    {
        txtTitle.text = title;
        txtContent.text = content;
        txtLeft.text = leftText;
        txtRight.text = rightText;
        SetButton(btnLeft, leftAction);
        SetButton(btnRight, rightAction);
        gameObject.SetActive(true);
    }

    void SetButton(Button button, UnityAction action)
    {
        // Clearing first stops a reused tip from also running the actions of an earlier show.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            // The tip is hidden before the action runs, so an action that shows the tip again
            // leaves it visible.
            gameObject.SetActive(false);
            // With a null action the press only closes the tip.
            if (action != null)
            {
                action();
            }
        });
    }
}
