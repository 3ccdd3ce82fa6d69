using System;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic;
using Mono.Data.Sqlite;
using UplArchivos.Stubs;
using Xunit;

namespace UplArchivos.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in on a new database and saves its connection string as the
	/// accounting system's setup does.
	/// </summary>
	public class BaseDatos
	{
		/// <summary>
		/// Appending .db gives a path other than the file GetTempFileName creates, so the fixture
		/// starts on a new database.
		/// </summary>
		private readonly string archivo = Path.GetTempFileName() + ".db";

		public BaseDatos()
		{
			SqlServer servidor = new SqlServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UplArchivos.sql"), archivo, 0);
			Interaction.SaveSetting("Sistema_Contable", "Busqueda", "CS", "Data Source=127.0.0.1," + servidor.Puerto + ";User ID=sa;Password=sa");
		}

		public void Insertar(string sql, object valor = null)
		{
			using (SqliteConnection cnn = new SqliteConnection("Data Source=" + archivo))
			using (SqliteCommand cmd = new SqliteCommand(sql, cnn))
			{
				cmd.Parameters.AddWithValue("@valor", valor);
				cnn.Open();
				cmd.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// One BaseDatos is shared by every test here, so each test keeps to its own Generadorid
	/// values.
	/// </summary>
	public class DAEnvioDocumentosApiEvlalioTests : IClassFixture<BaseDatos>
	{
		private readonly BaseDatos bd;
		private readonly DAEnvioDocumentosApiEvlalio da = new DAEnvioDocumentosApiEvlalio();

		public DAEnvioDocumentosApiEvlalioTests(BaseDatos bd)
		{
			this.bd = bd;
		}

		[Fact]
		public void GetEnvioDocumentos_DevuelveLosNoEnviados()
		{
			string base64 = Convert.ToBase64String(new byte[9000]);
			// Estado 0 reads as Pendiente, -1 as Reintentar and 7 as empty, while 1 is left out.
			// The 9000 bytes become 12000 Base64 characters.
			bd.Insertar("INSERT INTO EnvioDocumentosApiEvlalio (Generadorid, Estado, ReemplazarArchivoSiExiste, ArchivoBytesBase64) VALUES (1, 0, 1, @valor), (2, -1, 0, NULL), (3, 1, 0, NULL), (4, 7, 0, NULL)", base64);

			// Rows inserted by the other tests may also be pending.
			var pendientes = da.GetEnvioDocumentos().Where(d => d.Generadorid < 10).ToList();

			Assert.Equal(new[] { "1 Pendiente True", "2 Reintentar False", "4  False" },
				pendientes.Select(d => d.Generadorid + " " + d.Estado + " " + d.ReemplazarArchivoSiExiste));
			Assert.Null(pendientes[0].CreadoPor);
			Assert.Equal(base64, pendientes[0].ArchivoBytesBase64);
		}

		[Fact]
		public void GetDocumento_DevuelveElDocumentoOVacio()
		{
			bd.Insertar("INSERT INTO EnvioDocumentosApiEvlalio (Generadorid, CreadoPor, CreadoEl, Nombre, ID_Empresa) VALUES (10, 5, @valor, 'factura', 3)", new DateTime(2026, 12, 1, 8, 30, 0));

			EnvioDocumentosApiEvlalio documento = da.GetDocumento(10);

			// CreadoPor comes back as long and ID_Empresa as text. An unset Estado reads as
			// Pendiente.
			Assert.Equal(new object[] { 5L, new DateTime(2026, 12, 1, 8, 30, 0), "factura", "3", "Pendiente" },
				new object[] { documento.CreadoPor, documento.CreadoEl, documento.Nombre, documento.ID_Empresa, documento.Estado });
			// An unknown id gives an empty document, not null.
			Assert.Equal(0, da.GetDocumento(99).Generadorid);
		}

		[Fact]
		public void ActualizarEnvioDocumentosApiEvlalio_GuardaElResultado()
		{
			bd.Insertar("INSERT INTO EnvioDocumentosApiEvlalio (Generadorid, ModificadoPor) VALUES (20, 7)");
			EnvioDocumentosApiEvlalio documento = da.GetDocumento(20);
			documento.ModificadoPor = null;
			documento.ModificadoEl = new DateTime(2026, 12, 14, 10, 15, 30);
			documento.Estado = "Enviado";
			documento.UltimoMensaje = "Recibido";

			// The null ModificadoPor has to overwrite the stored 7.
			Assert.Equal(0, da.ActualizarEnvioDocumentosApiEvlalio(documento));

			documento = da.GetDocumento(20);
			Assert.Equal(new object[] { null, new DateTime(2026, 12, 14, 10, 15, 30), "Enviado", "Recibido" },
				new object[] { documento.ModificadoPor, documento.ModificadoEl, documento.Estado, documento.UltimoMensaje });
			Assert.DoesNotContain(da.GetEnvioDocumentos(), d => d.Generadorid == 20);
		}

		[Fact]
		public void GetDatosAccesoWeb_DevuelveLosDatosOVacio()
		{
			// The values are positional, so they follow the table's column order.
			bd.Insertar("INSERT INTO DatosAccesoWeb VALUES (1, 8, 'usuario', 'clave', 'proyecto', 1, '20111111112', '30222222223')");

			DatosAccesoWeb datos = DAEnvioDocumentosApiEvlalio.getDatosAccesoWeb(8, "Conta");

			Assert.Equal(new object[] { 1, "8", "usuario", "clave", "proyecto", 1, "20111111112", "30222222223" },
				new object[] { datos.Generadorid, datos.EmpresaId, datos.UserName, datos.Password, datos.Proyecto, datos.UsaAlphaDespachos, datos.CuitDespachanteAlphaDespachos, datos.CuitEmpresaS4 });
			// An unknown company still gives an object, with null fields.
			Assert.Null(DAEnvioDocumentosApiEvlalio.getDatosAccesoWeb(9, "Conta").UserName);
		}
	}
}
