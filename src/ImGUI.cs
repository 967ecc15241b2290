/*
 * Gives an immediate-mode API over DebugGUI: callers call Button, Toggle, Slider, Dropdown or Text
 * every frame with a label, and the first call builds a retained widget container stored in
 * _containers under that label. Later calls refresh the same container and return its current
 * value. Every call stamps the container's calledFrame, and EndOfFrameUpdate destroys any
 * container not called during the current frame, so a widget vanishes once code stops asking for
 * it. A value changed through the GUI in the matching frame wins over the caller's value;
 * otherwise the caller's value is pushed into the widget. Most calls return the passed value
 * untouched while the HUD is inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ImGUI
{
    private abstract class UIContainer
    {
        /// <summary>
        /// Frame of the last request; EndOfFrameUpdate destroys containers whose value is older
        /// than the current frame.
        /// </summary>
        public int calledFrame;
        /// <summary>
        /// Frame in which the widget's GUI callback last fired.
        /// </summary>
        protected int _pressedFrame;
        
        protected GameObject gameObject;

        protected string _panelID;
        protected string _label;
        
        /// <summary>
        /// Registers or touches the panel first so it survives the end-of-frame sweep, and rebuilds
        /// the widget if gameObject was cleared.
        /// </summary>
        public UIContainer Update(string panelID)
        {
            GetPanel(panelID); // Creates the panel if it doesn't already exist and registers it
            _panelID = panelID;
            
            if (gameObject == null)
                gameObject = InstantiateGameObject();
            
            calledFrame = DebugGUI.frameCount;
            return this;
        }

        public bool OnValueChangedByGUI()
        {
            // True only when the GUI callback fired in the frame given by calledFrame plus
            // DebugGUI.frameOffset.
            return calledFrame + DebugGUI.frameOffset == _pressedFrame;
        }

        public void Destroy()
        {
            if (gameObject != null)
                UnityEngine.Object.Destroy(gameObject);
            
            // References are cleared so a later Update would rebuild the widget.
            gameObject = null;
            _panelID = null;
            _label = null;
        }

        protected abstract GameObject InstantiateGameObject();
    }

    /// <summary>
    /// Created only by GetPanel, for panels DebugGUI does not already have.
    /// </summary>
    private class PanelContainer : UIContainer
    {
        private GridLayoutGroup _grid;

        public PanelContainer(string label)
        {
            _grid = DebugGUI.Instance.Panel(label);
            _label = label;
            // The panel object is the parent of the grid, so destroying it removes the whole
            // panel.
            gameObject = _grid.transform.parent.gameObject; // GridLayoutGroups are child components of Panels.
        }

        protected override GameObject InstantiateGameObject()
        {
            // A PanelContainer should never be updated, so we shouldn't need to worry
            // about the contents of this method.
            return null;
        }

        /// <summary>
        /// Stamps the frame so the panel stays alive while widgets use it, and returns the label
        /// that serves as the panel ID.
        /// </summary>
        public string Touch()
        {
            calledFrame = DebugGUI.frameCount;
            return _label;
        }
    }

    private class ButtonContainer : UIContainer
    {
        private Button _button;

        public ButtonContainer(string label, string panelID)
        {
            _label = label;
            _panelID = panelID;
            gameObject = InstantiateGameObject();
        }

        protected override GameObject InstantiateGameObject()
        {
            _button = DebugGUI.Instance.Button(_label, OnPress, GetPanel(_panelID));
            return _button.gameObject;
        }

        private void OnPress()
        {
            _pressedFrame = DebugGUI.frameCount;
        }

        public bool Value()
        {
            // True for only one frame per press, so a caller polling every frame sees each press
            // once.
            return _pressedFrame == DebugGUI.frameCount + DebugGUI.frameOffset;
        }
    }

    private class ToggleContainer : UIContainer
    {
        private Toggle _toggle;
        private bool _toggleValue;

        public ToggleContainer(string label, bool value, string panelID)
        {
            calledFrame = DebugGUI.frameCount;
            _label = label;
            _panelID = panelID;
            _toggleValue = value;
            gameObject = InstantiateGameObject();
        }

        protected override GameObject InstantiateGameObject()
        {
            _toggle = DebugGUI.Instance.Toggle(_label, OnToggle, _toggleValue, GetPanel(_panelID));
            return _toggle.gameObject;
        }

        private void OnToggle(bool value)
        {
            _pressedFrame = DebugGUI.frameCount;
            _toggleValue = value;
        }

        /// <summary>
        /// If the caller passes true while the widget is off and the user has not clicked this
        /// frame, the toggle is switched on and true is returned; if the user clicked this frame,
        /// the caller's value is ignored.
        /// </summary>
        public bool Value(bool value)
        {
            if (!OnValueChangedByGUI() && value != _toggleValue)
            {
                _toggle.isOn = value;
                _toggleValue = value;
            }

            return _toggleValue;
        }
    }

    private class SliderContainer : UIContainer
    {
        private Slider _slider;
        private float _value;
        private float _min;
        private float _max;

        public SliderContainer(string label, float value, float min, float max, string panelID)
        {
            calledFrame = DebugGUI.frameCount;
            _label = label;
            _panelID = panelID;
            _value = value;
            _min = min;
            _max = max;
            gameObject = InstantiateGameObject();
        }

        protected override GameObject InstantiateGameObject()
        {
            _slider = DebugGUI.Instance.Slider(_label, _min, _max, OnSlide, _value, GetPanel(_panelID));
            return _slider.gameObject;
        }

        private void OnSlide(float value)
        {
            _pressedFrame = DebugGUI.frameCount;
            _value = value;
        }

        public float Value(float value)
        {
            // PositiveInfinity means the caller supplied no value, so the slider keeps whatever
            // the user set.
            if (!OnValueChangedByGUI() && value != float.PositiveInfinity && value != _value)
            {
                _slider.value = value;
                _value = value;
            }

            return _value;
        }
    }

    private class DropdownContainer : UIContainer
    {
        private Dropdown _dropdown;
        private List<string> _options;
        private int _selectedValue;

        public DropdownContainer(string label, List<string> options, int selected, string panelID)
        {
            _label = label;
            _panelID = panelID;
            _options = options;
            _selectedValue = selected;
            gameObject = InstantiateGameObject();
        }

        protected override GameObject InstantiateGameObject()
        {
            // GetPanel makes sure the panel exists before the widget is created inside it.
            _dropdown = DebugGUI.Instance.Dropdown(_label, _options, OnValueChanged, _selectedValue, GetPanel(_panelID));
            return _dropdown.gameObject;
        }

        private void OnValueChanged(int value)
        {
            _pressedFrame = DebugGUI.frameCount;
            _selectedValue = value;
        }

        public int Value(int selectedValue)
        {
            if (!OnValueChangedByGUI() && _selectedValue != selectedValue)
            {
                _dropdown.value = selectedValue;
                _selectedValue = selectedValue;
            }

            return _selectedValue;
        }
    }

    private class DropdownEnumContainer<T> : UIContainer where T : IConvertible
    {
        private Dropdown _dropdown;
        private int _selectedValue;
        private T _selected;
        private List<string> _options;
        
        public DropdownEnumContainer(string label, T selected, string panelID = null)
        {
            calledFrame = DebugGUI.frameCount;
            _label = label;
            _panelID = panelID;
            // Options are the enum's member names, so the selected index is found by matching
            // ToString against them.
            _options = new List<string>(Enum.GetNames(typeof(T)));
            _selectedValue = _options.IndexOf(selected.ToString());
            _selected = selected;
            gameObject = InstantiateGameObject();
        }

        protected override GameObject InstantiateGameObject()
        {
            _dropdown = DebugGUI.Instance.Dropdown(_label, _options, OnValueChanged, _selectedValue, _panelID);
            return _dropdown.gameObject;
        }

        private void OnValueChanged(int value)
        {
            _pressedFrame = DebugGUI.frameCount;
            _selectedValue = value;
            // Converts the chosen option name back into the enum value.
            _selected = (T)Enum.Parse(typeof(T), _options[_selectedValue]);
        }

        public T Value(T selectedValue)
        {
            // Equals is used because == is not available on an unconstrained generic T.
            if (!OnValueChangedByGUI() && !Equals(_selected, selectedValue))
            {
                _selected = selectedValue;
                _selectedValue = _options.IndexOf(_selected.ToString());
                _dropdown.value = _selectedValue;
            }

            return _selected;
        }
    }

    private class TextContainer : UIContainer
    {
        private Text _text;
        private string _textValue;

        public TextContainer(string label, string text, string panelID)
        {
            _label = label;
            _textValue = text;
            _panelID = panelID;
            gameObject = InstantiateGameObject();
        }

        protected override GameObject InstantiateGameObject()
        {
            _text = DebugGUI.Instance.Text(_label, _textValue, _panelID);
            // Text is assigned again after creation, so the widget shows _textValue.
            _text.text = _textValue;
            return _text.gameObject;
        }

        public string Value(string value)
        {
            if (!OnValueChangedByGUI() && _textValue != value)
            {
                _text.text = value;
                _textValue = value;
            }

            return _textValue;
        }
    }

    /// <summary>
    /// Keyed by label or panel ID; labels must be unique across widget kinds, or the cast after
    /// lookup yields null.
    /// </summary>
    private static Dictionary<string, UIContainer> _containers = new Dictionary<string, UIContainer>();
    /// <summary>
    /// Keys are collected here first, because a dictionary cannot be changed while it is being
    /// enumerated.
    /// </summary>
    private static List<string> _containersToDestroy = new List<string>();

    public static bool Button(string label, string panelID = null)
    {
        if (!(DebugManager.isHudActive))
        {
            // No container is created while the HUD is hidden, so no press can be reported.
            return false;
        }
        
        UIContainer baseContainer;
        if (!_containers.TryGetValue(label, out baseContainer))
        {
            baseContainer = new ButtonContainer(label, panelID);
            _containers.Add(label, baseContainer);
        }

        return (baseContainer.Update(panelID) as ButtonContainer).Value();
    }

    public static bool Toggle(string label, bool value, string panelID = null)
    {
        if (!(DebugManager.isHudActive))
        {
            return value;
        }
        
        UIContainer baseContainer;
        if (!_containers.TryGetValue(label, out baseContainer))
        {
            baseContainer = new ToggleContainer(label, value, panelID);
            _containers.Add(label, baseContainer);
        }

        return (baseContainer.Update(panelID) as ToggleContainer).Value(value);
    }

    public static int Dropdown(string label, List<string> options, int selected, string panelID = null)
    {
        if (!(DebugManager.isHudActive))
        {
            return selected;
        }

        UIContainer baseContainer;
        if (!_containers.TryGetValue(label, out baseContainer))
        {
            baseContainer = new DropdownContainer(label, options, selected, panelID);
            _containers.Add(label, baseContainer);
        }

        return (baseContainer.Update(panelID) as DropdownContainer).Value(selected);
    }

    public static T Dropdown<T>(string label, T selected, string panelID = null) where T : IConvertible
    {
        if (!(DebugManager.isHudActive))
        {
            return selected;
        }

        UIContainer baseContainer;
        if (!_containers.TryGetValue(label, out baseContainer))
        {
            baseContainer = new DropdownEnumContainer<T>(label, selected, panelID);
            _containers.Add(label, baseContainer);
        }

        return (baseContainer.Update(panelID) as DropdownEnumContainer<T>).Value(selected);
    }

    public static float Slider(string label, float initialValue, float min, float max, float value, string panelID = null)
    {
        // The inactive-HUD return applies only when a real value is passed; with PositiveInfinity
        // the call still reaches the container.
        if (value != float.PositiveInfinity && !(DebugManager.isHudActive))
        {
            return value;
        }
        
        UIContainer baseContainer;
        if (!_containers.TryGetValue(label, out baseContainer))
        {
            baseContainer = new SliderContainer(label, initialValue, min, max, panelID);
            _containers.Add(label, baseContainer);
        }

        return (baseContainer.Update(panelID) as SliderContainer).Value(value);
    }

    public static void Text(string label, string text, string panelID = null)
    {
        if (!(DebugManager.isHudActive))
        {
            return;
        }
        
        UIContainer baseContainer;
        if (!_containers.TryGetValue(label, out baseContainer))
        {
            baseContainer = new TextContainer(label, text, panelID);
            _containers.Add(label, baseContainer);
        }

        Debug.Log("WTF");
        (baseContainer.Update(panelID) as TextContainer).Value(text);
    }

    public static float Slider(string label, float initialValue, float min, float max, string panelID = null)
    {
        // Passes PositiveInfinity so the slider is driven only by the user after its initial
        // value.
        return Slider(label, initialValue, min, max, float.PositiveInfinity, panelID);
    }

    private static string GetPanel(string panelID)
    {
        // A null panel ID is passed through unchanged.
        if (panelID == null)
            return panelID;

        UIContainer baseContainer;
        if (!_containers.TryGetValue(panelID, out baseContainer))
        {
            // Panels that DebugGUI already knows are returned as they are and never enter
            // _containers, so the sweep does not remove them.
            var panel = DebugGUI.GetPanel(panelID);
            if (panel == null) // Panel isn't created in GUI, so we'll create it ourselves
            {
                baseContainer = new PanelContainer(panelID);
                _containers.Add(panelID, baseContainer);
            }
            else
            {
                return panel;
            }
        }

        return (baseContainer as PanelContainer).Touch();
    }

    /// <summary>
    /// Must run after every widget call of the frame; a container last called in frame 10 has
    /// calledFrame 10 &lt; 11 at the end of frame 11, so it is destroyed and removed.
    /// </summary>
    public static void EndOfFrameUpdate()
    {
        foreach (var kvp in _containers)
        {
            if (kvp.Value.calledFrame < DebugGUI.frameCount)
            {
                kvp.Value.Destroy();
                _containersToDestroy.Add(kvp.Key);
            }
        }
        
        for (int i = 0; i < _containersToDestroy.Count; ++i)
            _containers.Remove(_containersToDestroy[i]);
        
        // The scratch list is emptied so the next sweep starts empty.
        if (_containersToDestroy.Count > 0)
            _containersToDestroy.Clear();
    }

    /// <summary>
    /// Empties both collections without destroying the widgets' GameObjects.
    /// </summary>
    public static void Destroy()
    {
        _containersToDestroy.Clear();
        _containers.Clear();
    }
}
