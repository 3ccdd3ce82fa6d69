/*
 * Plain property bag holding login credentials, a project and tax-number settings; nothing
 * validates it, so any string may stay null.
 */
namespace UplArchivos
{
    public class DatosAccesoWeb
    {
        public int Generadorid { get; set; }
        public string EmpresaId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Proyecto { get; set; }
        public int UsaAlphaDespachos { get; set; }
        public string CuitDespachanteAlphaDespachos { get; set; }
        public string CuitEmpresaS4 { get; set; }
    }
}
