/*
 * Method attribute carrying an optional display name and a ButtonMode. The constructors set either
 * one, both or neither, and read-only properties expose them.
 */
using System;

namespace EasyButtons
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public sealed class ButtonAttribute : Attribute
    {
        /// <summary>
        /// Null when the constructor used takes no name.
        /// </summary>
        private string name;
        /// <summary>
        /// Keeps the enum's default value when the constructor used takes no mode.
        /// </summary>
        private ButtonMode mode;

        public ButtonAttribute()
        {
        }

        public ButtonAttribute(string name)
        {
            this.name = name;
        }

        public ButtonAttribute(string name, ButtonMode mode)
        {
            this.name = name;
            this.mode = mode;
        }

        public ButtonAttribute(ButtonMode mode)
        {
            this.mode = mode;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public ButtonMode Mode
        {
            get
            {
                return mode;
            }
        }
    }
}
