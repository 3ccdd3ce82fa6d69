CREATE TABLE EnvioDocumentosApiEvlalio (
	Generadorid bigint NOT NULL PRIMARY KEY,
	CreadoPor bigint,
	CreadoEl datetime,
	ModificadoPor bigint,
	ModificadoEl datetime,
	ID_ClienteAlpha bigint,
	Nombre nvarchar(200),
	Extension nvarchar(10),
	ArchivoBytesBase64 ntext,
	Interno nvarchar(50),
	CuitDespachante nvarchar(20),
	CuitImpoExpo nvarchar(20),
	ReemplazarArchivoSiExiste bit,
	ID_Empresa int,
	Observaciones nvarchar(4000),
	Estado int NOT NULL DEFAULT 0,
	FechaEnvio datetime,
	UltimoMensaje nvarchar(4000)
)
GO
CREATE TABLE DatosAccesoWeb (
	Generadorid int NOT NULL PRIMARY KEY,
	EmpresaId int,
	UserName nvarchar(100),
	Password nvarchar(100),
	Proyecto nvarchar(100),
	UsaAlphaDespachos smallint,
	CuitDespachanteAlphaDespachos nvarchar(20),
	CuitEmpresaS4 nvarchar(20)
)
GO
CREATE PROCEDURE sp_EnvioDocumentosApiEvlalio_Pendientes_Sel
AS
SELECT * FROM EnvioDocumentosApiEvlalio WHERE Estado <> 1
GO
CREATE PROCEDURE sp_EnvioDocumentosApiEvlalio_LoadByPrimaryKey
	@GeneradorId bigint
AS
SELECT * FROM EnvioDocumentosApiEvlalio WHERE Generadorid = @GeneradorId
GO
CREATE PROCEDURE sp_EnvioDocumentosApiEvlalio_Upd
	@Control decimal(18,0) OUTPUT,
	@GeneradorId bigint,
	@ModificadoPor bigint =,
	@ModificadoEl datetime,
	@EstadoDescrip nvarchar(20),
	@UltimoMensaje nvarchar(4000) =
AS
UPDATE EnvioDocumentosApiEvlalio SET ModificadoPor = @ModificadoPor, ModificadoEl = @ModificadoEl,
	UltimoMensaje = @UltimoMensaje,
	Estado = CASE @EstadoDescrip WHEN 'Pendiente' THEN 0 WHEN 'Enviado' THEN 1 WHEN 'Reintentar' THEN -1 END
WHERE Generadorid = @GeneradorId;
SET @Control = @@ERROR
GO
CREATE PROCEDURE sp_getDatosAccesoWeb
	@Id_Empresa int
AS
SELECT * FROM DatosAccesoWeb WHERE EmpresaId = @Id_Empresa
GO
