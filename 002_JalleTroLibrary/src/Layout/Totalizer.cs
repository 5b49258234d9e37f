/*
 * Layout totalizer entry, identified by Id, placed by Position, and carrying a Title and a Tag.
 */
namespace JalleTro.Library.Layout
{
    public class Totalizer
    {
        #region Properties

        public int Id { get; set; }

        public string Title { get; set; }

        public int Position { get; set; }

        public string Tag { get; set; }


        #endregion
    }
}
