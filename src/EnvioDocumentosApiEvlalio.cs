/*
 * Mutable record for one document: file name, extension and Base64 content, tax IDs, audit stamps,
 * and status fields (state, send date, last message). No logic, validation or encoding happens
 * here.
 */
using System;

namespace UplArchivos
{
    public class EnvioDocumentosApiEvlalio
    {
        public long Generadorid { get; set; }
        public Nullable<long> CreadoPor { get; set; }
        /// <summary>
        /// Non-nullable DateTime fields default to DateTime.MinValue when never set.
        /// </summary>
        public DateTime CreadoEl { get; set; }
        public Nullable<long> ModificadoPor { get; set; }
        public DateTime ModificadoEl { get; set; }
        public Nullable<long> ID_ClienteAlpha { get; set; }
        public string Nombre { get; set; }
        public string Extension { get; set; }
        public string ArchivoBytesBase64 { get; set; }
        public string Interno { get; set; }
        public string CuitDespachante { get; set; }
        public string CuitImpoExpo { get; set; }
        public bool ReemplazarArchivoSiExiste { get; set; }
        public string ID_Empresa { get; set; }
        public string Observaciones { get; set; }
        public string Estado { get; set; }
        /// <summary>
        /// Nullable, unlike the audit dates, so an unset send date stays null.
        /// </summary>
        public Nullable<System.DateTime> FechaEnvio { get; set; }
        public string UltimoMensaje { get; set; }

    }
}
