/*
 * Designer that hides a fixed set of layout and appearance properties of its control from the
 * design-time property grid and from generated designer code. In PostFilterProperties, each listed
 * descriptor is replaced with a copy that carries hiding attributes. The dictionary is then passed
 * to the base class.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Drawing.Design;

namespace TalviTo.Touch.Controls
{
	public class NanoKeyButtonDesigner : ControlDesigner
	{
        public NanoKeyButtonDesigner() : base ()
        {
        }

		/// <summary>
		/// Replaces the named descriptor in the dictionary with a hidden copy, keyed by the same
		/// property name.
		/// </summary>
		private void HideProperty(string sPropertyName, System.Collections.IDictionary properties)
        {
            PropertyDescriptor propInfo = properties[sPropertyName] as PropertyDescriptor;
            // CreateProperty wraps the existing descriptor with extra attributes, so the property
            // still works at run time but is absent from the grid, IntelliSense and serialized
            // InitializeComponent code.
            propInfo = TypeDescriptor.CreateProperty(propInfo.ComponentType, propInfo, new Attribute[] {new BrowsableAttribute(false), new EditorBrowsableAttribute(EditorBrowsableState.Never), new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)});
            properties[propInfo.Name] = propInfo;
		}

		protected override void PostFilterProperties(System.Collections.IDictionary properties)
		{
			HideProperty("AutoSize", properties);
			HideProperty("BackColor", properties);
			HideProperty("BackgroundImage", properties);
			HideProperty("Font", properties);
			HideProperty("ForeColor", properties);
			HideProperty("IsPinned", properties);
			HideProperty("Margin", properties);
			HideProperty("Padding", properties);
			HideProperty("Size", properties);
			HideProperty("TextAlign", properties);
			HideProperty("UseMnemonic", properties);

			base.PostFilterProperties(properties);
		}
	}
}
