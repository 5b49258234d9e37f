namespace JalleTro.Library.Layout
{
    /// <summary>
    /// Agrupador de campos dentro da seção de layout. Tabelas dentro da seção
    /// podem ser agrupadas sob um mesmo título criando divisores dentro da seção
    /// que as agrupa.
    /// </summary>
    public class Grouper
    {
        #region Properties

        /// <summary>
        /// Obtém o ID do agrupador de um campo.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Obtém o título do agrupador de campos.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        public int Position { get; set; }

        public bool CloneFields { get; set; }

        #endregion
    }
}
