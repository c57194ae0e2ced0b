-- MwPharm++ tables (SQL Server); dates are ISO texts.
CREATE TABLE Patient (
  PatID        INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PatNum       NVARCHAR(50),
  PatName      NVARCHAR(255),
  PatDob       NVARCHAR(30),
  PatSex       INT,
  PatAddress   NVARCHAR(255),
  PatZip       NVARCHAR(20),
  PatCity      NVARCHAR(100),
  PatDoctor    NVARCHAR(100),
  PatPhysician NVARCHAR(100),
  PatWard      NVARCHAR(100),
  PatRoom      NVARCHAR(50),
  PatDesc      NVARCHAR(MAX),
  DefCaseID    INT,
  Race         INT       DEFAULT 0,
  Bw           FLOAT(53) DEFAULT 70,
  Bh           FLOAT(53) DEFAULT 175,
  Ccr          FLOAT(53) DEFAULT 80,
  LF           FLOAT(53) DEFAULT 100,
  Term         FLOAT(53) DEFAULT 40,
  Ccy          FLOAT(53) DEFAULT 0.8,
  HidePatient  INT       DEFAULT 0
);
CREATE TABLE Drug (
  DrugID       INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  DrugName     NVARCHAR(255) NOT NULL,
  DrugNameLOC  NVARCHAR(255),
  ATCode       NVARCHAR(20),
  DrugDesc     NVARCHAR(MAX),
  DefModelID   INT,
  LastModified NVARCHAR(30),
  HideDrug     INT DEFAULT 0
);
CREATE TABLE Diagram (
  DiagramID    INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  HashCode     NVARCHAR(32),
  DiagramXML   NVARCHAR(MAX)
);
CREATE TABLE MwpUser (
  UserID       INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  FullName     NVARCHAR(255),
  UserName     NVARCHAR(50),
  PassWord     NVARCHAR(50),
  UserLevel    INT DEFAULT 1,
  HideMwpUser  INT DEFAULT 0
);
CREATE TABLE Model (
  ModelID       INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  ModelName     NVARCHAR(255) NOT NULL,
  RefDrugID     INT,
  RefModDiaID   INT,
  PubMedID      NVARCHAR(50),
  ModelDesc     NVARCHAR(MAX),
  PopulationXML NVARCHAR(MAX),
  HideModel     INT DEFAULT 0
);
CREATE TABLE Casus (
  CaseID       INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  RefPatID     INT,
  RefModelID   INT,
  RefCaseDiaID INT,
  CaseDate     NVARCHAR(30),
  CaseDesc     NVARCHAR(MAX),
  ModelXML     NVARCHAR(MAX),
  HideCasus    INT DEFAULT 0
);
GO
