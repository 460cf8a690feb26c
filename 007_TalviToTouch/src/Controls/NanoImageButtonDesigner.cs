using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace TalviTo.Touch.Controls
{
    /// <summary>
    /// Keeps size, colours, fonts and padding fixed by each button's constructor out of the
    /// property grid and out of generated code.
    /// </summary>
    public class NanoImageButtonDesigner : ControlDesigner
    {
        /// <summary>
        /// ctor
        /// </summary>
        public NanoImageButtonDesigner()
            : base()
        { }

        /// <summary>
        /// HideProperty - Remove the property from the consolidated
        /// control, so it is not availble in the designer.
        /// </summary>
        /// <param name="sPropertyName">Name of the property we are hiding</param>
        /// <param name="properties">Collection of the properties</param>
        private void HideProperty(string sPropertyName, IDictionary properties)
        {
            // The name must exist in the collection; otherwise pd is null and the next line
            // throws.
            PropertyDescriptor pd = properties[sPropertyName] as PropertyDescriptor;
            pd = TypeDescriptor.CreateProperty(pd.ComponentType, pd,
                new Attribute[] {
                    new BrowsableAttribute(false),
                    new EditorBrowsableAttribute(EditorBrowsableState.Never),
                    new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)});
            properties[pd.Name] = pd;
        }

        /// <summary>
        /// SaveProperty - Save the property from the consolidated
        /// control, so it is availble in the designer.
        /// </summary>
        /// <param name="sPropertyName">Name of the property we are saving</param>
        /// <param name="properties">Collection of the properties</param>
        private void ShowProperty(string sPropertyName, IDictionary properties)
        {
            PropertyDescriptor pd = properties[sPropertyName] as PropertyDescriptor;
            pd = TypeDescriptor.CreateProperty(pd.ComponentType, pd,
                new Attribute[] {
                    new BrowsableAttribute(true),
                    new EditorBrowsableAttribute(EditorBrowsableState.Always),
                    new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)});
                properties[pd.Name] = pd;
        }

        /// <summary>
        /// PostFilterProperties setting the properties visibility.
        /// </summary>
        /// <param name="properties">Collection of the properties</param>
        protected override void PostFilterProperties(IDictionary properties)
        {
            HideProperty("BackColor", properties);
            HideProperty("BackgroundImage", properties);
            HideProperty("Font", properties);
            HideProperty("ForeColor", properties);
            HideProperty("Margin", properties);
            HideProperty("Padding", properties);
            HideProperty("Size", properties);
            // Text stays editable and serialized, even for buttons whose Text is hidden.
            ShowProperty("Text", properties);
            base.PostFilterProperties(properties);
        }
    }
}
