#region Using

using System.Collections.Generic;
using System.Linq;

#endregion

namespace JalleTro.Library.Layout
{
    public class Section
    {
        #region Properties

        /// <summary>
        /// Obtém o título da seção.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Obtém a posição da seção em relação às outras.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Obtém a lista de campos que deverão aparecer dentro da seção.
        /// </summary>
        public IEnumerable<Element> Elements { get; set; }

        public int? SubMenuId { get; set; }

        public IEnumerable<Grouper> Groupers { get; set; }

        public IEnumerable<Totalizer> Totalizers { get; set; }


        public bool HasGrouper => Groupers?.Any() == true;

        public bool HasTotalizer => Totalizers?.Any() == true;

        #endregion
    }
}
