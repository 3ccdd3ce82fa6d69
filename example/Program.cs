using System;
using Microsoft.VisualBasic;

namespace UplArchivos.Ejemplo
{
	public class Program
	{
		/// <summary>
		/// Example.exe connection-string company-id
		/// </summary>
		public static void Main(string[] args)
		{
			// What the accounting system's setup does.
			Interaction.SaveSetting("Sistema_Contable", "Busqueda", "CS", args[0]);
			// Created after the setting is saved, so its calls use the connection string from
			// args[0].
			DAEnvioDocumentosApiEvlalio da = new DAEnvioDocumentosApiEvlalio();
			var pendientes = da.GetEnvioDocumentos();
			foreach (EnvioDocumentosApiEvlalio pendiente in pendientes)
				Console.WriteLine("{0} {1}.{2} {3}", pendiente.Generadorid, pendiente.Nombre, pendiente.Extension, pendiente.Estado);
			if (pendientes.Count == 0)
				Console.WriteLine("None pending");
			else
			{
				// Only the first pending document is marked as sent on each run. A missing row
				// comes back as an empty document with Generadorid 0.
				EnvioDocumentosApiEvlalio documento = da.GetDocumento(pendientes[0].Generadorid);
				foreach (var propiedad in documento.GetType().GetProperties())
					Console.WriteLine("  {0}: {1}", propiedad.Name, propiedad.GetValue(documento));
				documento.ModificadoEl = DateTime.Now;
				documento.Estado = "Enviado";
				documento.UltimoMensaje = "Sent";
				// 0 means the update was saved.
				Console.WriteLine("Status " + da.ActualizarEnvioDocumentosApiEvlalio(documento));
			}
			DatosAccesoWeb datos = DAEnvioDocumentosApiEvlalio.getDatosAccesoWeb(int.Parse(args[1]), "");
			if (datos == null)
				Console.WriteLine("The call failed");
			else if (datos.EmpresaId == null)
				Console.WriteLine("The company has none");
			else
				Console.WriteLine("{0} {1} {2} {3} {4}", datos.UserName, datos.Proyecto, datos.UsaAlphaDespachos, datos.CuitDespachanteAlphaDespachos, datos.CuitEmpresaS4);
		}
	}
}
