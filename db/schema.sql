-- Tables that agentodoscfe and prcgenerarcfe read and update.
CREATE TABLE IF NOT EXISTS EmpresasConfiguracionCFE (
   EmpresaId bigint NOT NULL PRIMARY KEY,
   EmpresaRUC bigint NOT NULL
);

CREATE TABLE IF NOT EXISTS FECab (
   EmpresaId bigint NOT NULL,
   FEFechaAlta date NOT NULL,
   FECabId bigint NOT NULL,
   FEFacturaEsExterna smallint,
   FECabEstadoFactura char(1),
   FEFinInterfase char(1),
   PRIMARY KEY (EmpresaId, FEFechaAlta, FECabId)
);
