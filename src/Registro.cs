using Microsoft.VisualBasic;

namespace UplArchivos
{
	public static class Registro
	{
		/// <summary>
		/// Returns the value that Visual Basic's program settings keep for the application, section
		/// and key, or the default when there is none.
		/// </summary>
		public static string GetSetting(string aplicacion, string seccion, string clave, string porDefecto)
		{
			return Interaction.GetSetting(aplicacion, seccion, clave, porDefecto);
		}
	}
}
