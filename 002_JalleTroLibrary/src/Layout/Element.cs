#region Using

using System;
using System.Collections.Generic;

#endregion

namespace JalleTro.Library.Layout {
    public class Element : ICloneable {
        #region Properties

        /// <summary>
        /// Obtém a posição do elemento em relação aos outros.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Obtém um texto de identificação do elemento, que é a
        /// variável que será utilizada em toda a aplicação.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Obtém o tipo de representação do elemento.
        /// </summary>
        public string ElementType { get; set; }

        /// <summary>
        /// Obtém o texto de ajuda caso o elemento necessite de ajuda para 
        /// entendimento do usuário.
        /// </summary>
        public string Placeholder { get; set; }

        /// <summary>
        /// Obtém o valor do elemento para salvar no Banco de Dados
        /// caso o elemento não seja uma tabela, e sim um elemento
        /// único, como, por exemplo, dropdown.
        /// </summary>
        public object Value { get; set; }

        public int? GrouperId { get; set; }

        public int? TotalizerId { get; set; }

        public int? FieldDoTotalizador { get; set; }

        /// <summary>
        /// Obtém o texto de identificação da tabela onde os valores
        /// deverão ser obtidos ou lançados.
        /// </summary>
        public string TableId { get; set; }
        
        /// <summary>
        /// Obtém o valor true ou false caso o campo possa ser
        /// múltipla escolha ou apenas uma escolha.
        /// </summary>
        public bool SingleSelect { get; set; }

        public bool ehObrigatorio { get; set; }

        /// <summary>
        /// Obtém o ID do elemento, caso seja um tipo que faça seleção
        /// de opções, como, por exemplo, dropdown
        /// </summary>
        /// <value>The identifier.</value>
        public int? Id { get; set; }

        /// <summary>
        /// Obtém as opções disponíveis para o elemento caso ele seja
        /// um tipo de seleção
        /// </summary>
        public IEnumerable<Element> Options { get; set; }

        #endregion

        public object Clone() {
            return MemberwiseClone();
        }
    }
}
