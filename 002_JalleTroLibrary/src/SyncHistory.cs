/*
 * Records a Date for the Usuario given by UsuarioId, one row per entry.
 */
using System;

namespace JalleTro.Library
{
    public class SyncHistory
    {
        public int SyncHistoryId { get; set; }
        public int UsuarioId { get; set; }
        public DateTime Date { get; set; }
    }
}
