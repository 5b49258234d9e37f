/*
 * Top of a layout: a title, its sections and optional submenus, with a lookup of element types by
 * tag.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Library.Layout
{
    public class Root
	{
		#region Properties
		public string Title { get; set; }

		public IEnumerable<Section> Sections { get; set; }

		public IEnumerable<Grouper> SubMenus { get; set; }

		public bool HasSubMenu => SubMenus?.Any() == true;

		#endregion

		#region Methods

		/// <summary>
		/// Searches sections in order and returns the ElementType of the first element whose Tag
		/// matches ignoring case, or null; a null Sections or Tag throws.
		/// </summary>
		public string ElementTypeByTag(string tag)
		{
			foreach(var section in Sections)
			{
				var element = section.Elements.FirstOrDefault(x => x.Tag.ToUpper() == tag.ToUpper());

				if(element != null)
				{
					return element.ElementType;
				}
			}

			return null;
		}

		#endregion
	}
}
