using System;

namespace Shark.Utilities
{
    /// <summary>
    /// Represents an attribute which indicates the class or property support GUI integration
    /// </summary>
    /// <remarks>
    /// <para>Framework can automatically build default GUI for classes with GUISupport attribute. To integrate the class with GUI, a static constructor should be defined on the class, in which a call to StaticConfigurator is made.</para>
    /// <para>The attribute can be applied on a property indicating the property contains sufficient information to provide functionality and UI tweak for the property.</para>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class GUISupportAttribute : Attribute
    {
        /// <summary>
        /// used to specify the category of a class or member at design-time; for developers.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// used to specify the user readable name of a class or member.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// specifies a description for a property or event.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// specifies the type of desired editor.
        /// </summary>
        public GUIEditorTypes EditorType { get; private set; }

        /// <summary>
        /// EditorType starts as Default so that the three argument form picks the editor
        /// automatically.
        /// </summary>
        public GUISupportAttribute(string category, string displayName, string description)
        {
            this.Category = category;
            this.DisplayName = displayName;
            this.Description = description;

            this.EditorType = GUIEditorTypes.Default;
        }

        /// <summary>
        /// Chains to the three argument constructor first, then overrides only the editor type.
        /// </summary>
        public GUISupportAttribute(string category, string displayName, string description, GUIEditorTypes editorType)
            : this(category, displayName, description)
        {
            this.EditorType = editorType;
        }
    }
}
