/*
 * Builds a runtime debug menu from Unity UI widgets and runs an immediate-mode GUI pass at the end
 * of each frame. Each widget method clones one of the inspector-assigned templates through
 * CreateUI and places it under the panel named by panelID. It then sets the widget's starting
 * value and forwards the widget's change event to the caller's delegate. Panels are looked up by
 * name among the siblings of panelGroup, and one is created when no name matches. Update and
 * LateUpdate flip the static update and lateUpdate flags in that order, and LateUpdate, while the
 * HUD is active, defers ImGUI.EndOfFrameUpdate until the frame has finished rendering.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

public partial class DebugGUI : MonoBehaviour
{
    public delegate void OnBoolChangedDelegate(bool value);
    public delegate void OnEnumChangedDelegate<T>(T value);
    public delegate void OnFloatChangedDelegate(float value);
    public delegate void OnFunctionDelegate();
    public delegate void OnIntChangedDelegate(int value);

    /// <summary>
    /// Its parent is the container for every panel; panels are both searched for and created among
    /// that parent's children.
    /// </summary>
    public GridLayoutGroup panelGroup;

    public Button button;
    public GameObject slider;
    public GameObject separator;
    public GameObject dropdown;
    public GameObject toggle;
    public GameObject panel;
    public GameObject text;

    /// <summary>
    /// Paired with update: Update sets update true and lateUpdate false, and LateUpdate does the
    /// reverse, so code can tell which phase of the current frame it runs in.
    /// </summary>
    public static bool lateUpdate = false;

    public static bool update = false;
    /// <summary>
    /// -1 while update is true (set in Update, cleared in LateUpdate), otherwise 0.
    /// </summary>
    public static int frameOffset { get { return DebugGUI.update ? -1 : 0; } }
    /// <summary>
    /// Copied from Time.frameCount at the start of each Update.
    /// </summary>
    public static int frameCount = 0;

    /// <summary>
    /// One instance, reused by every ImGUIUpdate coroutine rather than allocated each frame.
    /// </summary>
    WaitForEndOfFrame       _waitForEndOfFrame  = new WaitForEndOfFrame();

    /// <summary>
    /// The new panel becomes a sibling of panelGroup, which is where FindPanelTransformWithID looks
    /// for existing panels.
    /// </summary>
    public GridLayoutGroup Panel(string label)
    {
        return CreateUI<GridLayoutGroup>(label, panel.gameObject, panelGroup.transform.parent);
    }

    public Button Button(string label, OnFunctionDelegate onClick, string panelID = null)
    {
        var but = CreateUI<Button>(label, button.gameObject, FindPanelTransformWithID(panelID));
        but.onClick.AddListener(() => { onClick(); });
        return but;
    }

    public Toggle Toggle(string label, OnBoolChangedDelegate onToggle, bool value = false, string panelID = null)
    {
        var tog = CreateUI<Toggle>(label, toggle, FindPanelTransformWithID(panelID));
        tog.isOn = value;
        tog.onValueChanged.AddListener((bool val) => { onToggle(val); });
        return tog;
    }

    /// <summary>
    /// Goes through FindPanelTransformWithID, so an unknown ID creates that panel. Returns the name
    /// of the GridLayoutGroup transform found or created, or null for a null ID. Needs an enabled
    /// instance, since Instance is null otherwise.
    /// </summary>
    public static string GetPanel(string panelID)
    {
        var parent = DebugGUI.Instance.FindPanelTransformWithID(panelID);
        string name = null;
        if (parent != null)
        {
            name = parent.name;
        }
        return name;
    }

    Transform FindPanelTransformWithID(string panelID)
    {
        // A null ID gives a null parent, which the widget methods pass to CreateUI unchanged.
        if (panelID == null)
        {
            return null;
        }
        var parent = panelGroup.transform.parent;
        int childCount = parent.childCount;

        // Exact name match; the first matching child wins, and the result is that child's first
        // GridLayoutGroup from GetComponentInChildren, which may be on the child itself or nested
        // in it.
        for (int i = 0; i < childCount; ++i)
        {
            var child = parent.GetChild(i);
            if (child.name == panelID)
            {
                return child.GetComponentInChildren<GridLayoutGroup>().transform;
            }
        }
        // No child matched, so a new panel is created with the ID as its label.
        return Panel(panelID).transform;
    }

    public Slider Slider(string label, float min, float max, OnFloatChangedDelegate onValueChanged, float value = float.NegativeInfinity, string panelID = null)
    {
        var sli = CreateUI<Slider>(label, slider, FindPanelTransformWithID(panelID));
        // Negative infinity means no starting value was given, so the slider starts mid-range: min
        // 0 and max 10 give 5.
        if (value == float.NegativeInfinity) value = (min + max) * 0.5f;
        // The range is set before the value because a Unity Slider clamps its value to the current
        // min and max.
        sli.minValue = min;
        sli.maxValue = max;
        sli.value = value;

        sli.onValueChanged.AddListener((float val) => { onValueChanged(val); });

        return sli;
    }

    public Text Text(string label, string text, string panelID = null)
    {
        var txt = CreateUI<Text>(label, this.text, FindPanelTransformWithID(panelID));
        txt.text = text;
        return txt;
    }


    public Dropdown Dropdown(string label, List<string> options, OnIntChangedDelegate onValueChanged, int value = 0,  string panelID = null)
    {
        var drop = CreateUI<Dropdown>(label, dropdown, FindPanelTransformWithID(panelID));
        drop.AddOptions(options);
        drop.value = value;
        drop.onValueChanged.AddListener((int val) => { onValueChanged(val); });
        return drop;
    }

    public Dropdown Dropdown<T>(string label, OnEnumChangedDelegate<T> onValueChanged, T selected = default(T), string panelID = null)
        where T : IConvertible
    {
        var drop = CreateUI<Dropdown>(label, dropdown, FindPanelTransformWithID(panelID));

        // Enum.GetNames throws unless T is an enum type; the listener below captures this list to
        // map the chosen index back to a name.
        var enumsWithDefault = new List<string>(Enum.GetNames(typeof(T)));


        // The starting index is found by matching the value's ToString against the enum names.
        var defVal = enumsWithDefault.IndexOf(selected.ToString());
        drop.AddOptions(enumsWithDefault);
        drop.value = defVal;
        drop.onValueChanged.AddListener((int val) => { onValueChanged((T)Enum.Parse(typeof(T), enumsWithDefault[val])); });
        return drop;
    }

    public void Update()
    {
        DebugGUI.frameCount = Time.frameCount;
        update = true;
        lateUpdate = false;
    }

    public void LateUpdate()
    {
        update = false;
        lateUpdate = true;
        if (!DebugManager.isHudActive) return;
        StartCoroutine(ImGUIUpdate());
    }
    
    /// <summary>
    /// Started once per LateUpdate while the HUD is active; it resumes after the frame is rendered
    /// and then runs ImGUI's end-of-frame work.
    /// </summary>
    IEnumerator ImGUIUpdate()
    {
        yield return _waitForEndOfFrame;

        ImGUI.EndOfFrameUpdate();
    }
    
    void OnDestroy()
    {
        ImGUI.Destroy();
    }
    public static DebugGUI Instance
    {
        get
        {
            return _instance;
        }
    }
    /// <summary>
    /// The most recently enabled instance becomes Instance; disabling any instance clears it, even
    /// if another one is still enabled.
    /// </summary>
    public void OnEnable()
    {
        _instance = this;
    }
    public void OnDisable()
    {
        _instance = null;
    }

    static DebugGUI _instance = null;
}
