/*
 * Shows a line of speech for its subject, drives the Animator talk bool and ends after a time
 * based on the text length plus an optional extra delay. ParseAttributes takes the text from token
 * 2, the colour from the speaker ID or token 4, and the extra delay from token 3. Execute works
 * out the display time and shows the message through ContextualMessageSystem, attached to the
 * subject or, for an "OFF" speaker, at the centre of the world UI camera's view. It then tints the
 * message's Text and enables Update until the deadline passes.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Globalization;

[System.Serializable]
public class CS_Talk : CS_Action
{
    public static int hashed_B_Talk = Animator.StringToHash("B_Talk");
    public static int hashed_BT_Talk = Animator.StringToHash("BT_Talk");

    protected string textToSay = string.Empty;
    protected float totalTime;
    /// <summary>
    /// A 20-character line at 0.1 per character shows for 2 time units before any extra delay.
    /// </summary>
    public float timePerCharacter = 0.1f;
    protected float timeToMarkAsEnded = float.MaxValue;
    protected bool ignoreTimeScale = true;
    protected bool isVoiceInOff;

    public Color colorForP1 = Color.red;
    public Color colorForP2 = Color.red;
    public Color colorForOff = Color.white;
    /// <summary>
    /// Stays at default (all components zero) unless a speaker ID or token 4 sets it; Execute does
    /// not tint when it is still default.
    /// </summary>
    protected Color colorForText;

    public GameObject textSpeechPrefab;
    public GameObject voiceInOffPrefab;

    public override bool hasEnded {
        get {
            return (timeToMarkAsEnded <= InGameTime.time);
        }
        set {
            if (subjectInfo.animator != null)
            {
                // The talk bool is true while the action is running and false once it has ended or
                // been cancelled.
                subjectInfo.animator.SetBool(hashed_B_Talk, !value);
            }

            base.hasEnded = value;
        }
    }

    void Awake()
    {
        enabled = false;
    }

    protected override void ParseAttributes( string[] tokens)
    {
        int count = tokens.Length;

        if (count < 3)
        {
            return;
        }
        // Strips surrounding quotes, tabs and line-break characters, so a quoted script field or a
        // trailing carriage return does not show on screen.
        textToSay = tokens[2].Trim(new char[]{'"','\t','\r','\n'});

        // The P1, P2 and OFF speaker IDs set the colour themselves and ignore token 4; only other
        // IDs read a colour from token 4.
        if (subjectInfo.characterID.Equals("P1"))
        {
            colorForText = colorForP1;
        }
        else if (subjectInfo.characterID.Equals("P2"))
        {
            colorForText = colorForP2;
        }
        else if (subjectInfo.characterID.Equals("OFF"))
        {
            isVoiceInOff = true;
            colorForText = colorForOff;
        }
        else if (count >= 5)
        {
            colorForText = NGUIText.ParseColor(tokens[4]);
        }

        // Token 3 is extra time after the text's display time; without it the action ends as soon
        // as the display time has elapsed.
        if (count >= 4)
        {
            timeToMarkAsEnded = float.Parse(tokens[3], CultureInfo.InvariantCulture.NumberFormat);
        }
        else
        {
            timeToMarkAsEnded = 0;
        }
    }

    public override void Execute()
    {
        // For example, 30 characters at 0.1 give 3; with token 3 = 1.5 and InGameTime.time = 10,
        // the deadline is 1.5 + 10 + 3 = 14.5.
        totalTime = textToSay.Length * timePerCharacter;
        timeToMarkAsEnded += InGameTime.time + totalTime;
        GameObject messageObject = null;
        if (!isVoiceInOff)
        {
            messageObject = ContextualMessageSystem.ShowCustomMessage(textToSay, subjectInfo.transform, EntityPool<ContextualMessage>.GetPoolForGameObject(textSpeechPrefab), totalTime);
        }
        else
        {
            // Voice messages from an "OFF" speaker have no anchor transform and use their own
            // prefab's pool.
            messageObject = ContextualMessageSystem.ShowCustomMessage(textToSay, null, EntityPool<ContextualMessage>.GetPoolForGameObject(voiceInOffPrefab), totalTime);
            GameObject UICameraObj = GameObject.FindGameObjectWithTag("WorldUICamera");
            if (UICameraObj != null)
            {
                Camera UICamera = UICameraObj.GetComponent<Camera>();
                if (UICamera != null)
                {
                    // Half the screen size is the screen centre, placed at depth 1 in front of the
                    // UI camera.
                    messageObject.transform.position = UICamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 1) * 0.5f);
                }
            }
        }
        if (subjectInfo.animator != null)
        {
            // A new random value in [0, 1] is written to BT_Talk for every line.
            subjectInfo.animator.SetFloat(hashed_BT_Talk, UnityEngine.Random.value);
        }
        if (messageObject != null)
        {
            Text textComponent = messageObject.GetComponentInChildren<Text>();
            // A default colour means none was chosen, so the prefab keeps its own text colour.
            if (textComponent != null && colorForText != default(Color))
            {
                textComponent.color = colorForText;
            }
        }
        hasEnded = false;
        enabled = true;
    }

    void Update()
    {
        if (hasEnded)
        {
            hasEnded = true;
            enabled = false;
            return;
        }
    }

    public override void Cancel()
    {
        hasEnded = true;
        enabled = false;
    }

}
