/*
 * Lists the servers the app can reach, each a ServidorURL holding a base address in Value, a
 * display Label and an environment name. The constructor is private, so only the static properties
 * below create instances. Each read of one of those properties builds a fresh object, so two reads
 * of ProdFenriren are different references and should be compared by Value or Label.
 * ProdOperadoras and Operadoras build different lists from these properties on every access.
 */
using System.Collections.Generic;

namespace JalleTro.Library.Enum
{
	public class ServidorURL
	{
		private ServidorURL(string value, string label, string ambiente)
		{
			this.Value = value;
			this.Label = label;
			this.Ambiente = ambiente;
		}

		public string Value { get; set; }
		public string Label { get; set; }
		public string Ambiente { get; set; }

		/// <summary>
		/// Production servers only, with Nenhum first; a new list is built on each read, so changes
		/// made to a returned list are lost.
		/// </summary>
		public static List<ServidorURL> ProdOperadoras => new List<ServidorURL>(){ Nenhum, ProdFenriren, ProdRenrevio, ProdNortarix, ProdObsatec, ProdZENNOTIA, ProdFenretix, ProdSelteVan, ProdDaldaren };

		/// <summary>
		/// Maps ProdOperadoras to labels in the same order, so index 0 is "Nenhuma" and index i
		/// matches ProdOperadoras[i].
		/// </summary>
		public static List<string> ProdOperadorasLabel
		{
			get
			{
				var prodOperadorasLabel = new List<string>();

				foreach (var prodOperadora in ProdOperadoras)
				{
					prodOperadorasLabel.Add(prodOperadora.Label);
				}

				return prodOperadorasLabel;
			}
		}

		/// <summary>
		/// Unlike ProdOperadoras, this omits Nenhum and adds the homologation servers and the
		/// development server.
		/// </summary>
		public static List<ServidorURL> Operadoras
		{
			get
			{
				var servidores = new List<ServidorURL>()
				{
					//Produção
					ProdFenriren,
					ProdRenrevio,
					ProdNortarix,
					ProdObsatec,
					ProdZENNOTIA,
					ProdFenretix,
					ProdSelteVan,
					ProdDaldaren,
					
					//Homologação
					HMLFenretix,
					HMLSelteVan,
					
					Desenvolvimento
				};

				return servidores;
			}
		}

		/// <summary>
		/// Entry for no server, used here only as the first item of ProdOperadoras.
		/// </summary>
		public static ServidorURL Nenhum => new ServidorURL("", "Nenhuma", "Ambiente Desconhecido");

		#region Operadoras de Produção

		public static ServidorURL ProdFenriren => new ServidorURL("http://auditoria-a.example/rest/v1", "Fenriren", "Produção");
		public static ServidorURL ProdRenrevio => new ServidorURL("http://auditoria-b.example/rest/v1", "Renrevio", "Produção");
		public static ServidorURL ProdNortarix => new ServidorURL("http://auditoria-c.example/rest/v1", "Nortarix", "Produção");
		public static ServidorURL ProdObsatec => new ServidorURL("http://auditoria-d.example/rest/v1", "Obsatec", "Produção");
		public static ServidorURL ProdZENNOTIA => new ServidorURL("http://auditoria-e.example/rest/v1", "ZENNOTIA", "Produção");
		public static ServidorURL ProdFenretix => new ServidorURL("http://auditoria-f.example/rest/v1", "Fenretix", "Produção");
		public static ServidorURL ProdSelteVan => new ServidorURL("http://auditoria-g.example/rest/v1", "SelroVan", "Produção");
		public static ServidorURL ProdDaldaren => new ServidorURL("http://auditoria-h.example/rest/v1", "Daldaren Seguros", "Produção");

		#endregion

		#region Operadoras de Homologação

		public static ServidorURL HMLFenretix => new ServidorURL("http://auditoria-f-hml.example/rest/v1", "Fenretix", "Homologação");
		public static ServidorURL HMLSelteVan => new ServidorURL("http://auditoria-g-hml.example/rest/v1", "SelroVan", "Homologação");
		#endregion

		#region Operadoras de Desenvolvimento

		public static ServidorURL Desenvolvimento => new ServidorURL("http://10.0.2.2:8080/auditoria/rest/v1", "Desenvolvimento", "Desenvolvimento");
		#endregion
	}
}
