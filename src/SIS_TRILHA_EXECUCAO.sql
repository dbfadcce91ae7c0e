CREATE TABLE SIS_TRILHA_EXECUCAO (
    audCodEmpresa VARCHAR(3) NOT NULL,
    audIDUsuario VARCHAR(20) NOT NULL,
    audEstacao VARCHAR(50),
    audDataExecucao DATE NOT NULL,
    audHoraExecucao CHAR(8) NOT NULL,
    audModulo SMALLINT NOT NULL,
    audOperacao VARCHAR(255)
);
