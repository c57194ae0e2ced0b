-- MwPharm++ tables (SQLite); dates are ISO texts. Foreign keys are declared here (SQLite cannot add them later).
CREATE TABLE Patient (
  PatID        INTEGER PRIMARY KEY AUTOINCREMENT,
  PatNum       TEXT,
  PatName      TEXT,
  PatDob       TEXT,
  PatSex       INT,
  PatAddress   TEXT,
  PatZip       TEXT,
  PatCity      TEXT,
  PatDoctor    TEXT,
  PatPhysician TEXT,
  PatWard      TEXT,
  PatRoom      TEXT,
  PatDesc      TEXT,
  DefCaseID    INT,
  Race         INT   DEFAULT 0,
  Bw           FLOAT DEFAULT 70,
  Bh           FLOAT DEFAULT 175,
  Ccr          FLOAT DEFAULT 80,
  LF           FLOAT DEFAULT 100,
  Term         FLOAT DEFAULT 40,
  Ccy          FLOAT DEFAULT 0.8,
  HidePatient  INT   DEFAULT 0
);
CREATE TABLE Drug (
  DrugID       INTEGER PRIMARY KEY AUTOINCREMENT,
  DrugName     TEXT NOT NULL,
  DrugNameLOC  TEXT,
  ATCode       TEXT,
  DrugDesc     TEXT,
  DefModelID   INT,
  LastModified TEXT,
  HideDrug     INT DEFAULT 0
);
CREATE TABLE Diagram (
  DiagramID    INTEGER PRIMARY KEY AUTOINCREMENT,
  HashCode     TEXT,
  DiagramXML   TEXT
);
CREATE TABLE MwpUser (
  UserID       INTEGER PRIMARY KEY AUTOINCREMENT,
  FullName     TEXT,
  UserName     TEXT,
  PassWord     TEXT,
  UserLevel    INT DEFAULT 1,
  HideMwpUser  INT DEFAULT 0
);
CREATE TABLE Model (
  ModelID       INTEGER PRIMARY KEY AUTOINCREMENT,
  ModelName     TEXT NOT NULL,
  RefDrugID     INT REFERENCES Drug (DrugID) ON DELETE CASCADE,
  RefModDiaID   INT REFERENCES Diagram (DiagramID),
  PubMedID      TEXT,
  ModelDesc     TEXT,
  PopulationXML TEXT,
  HideModel     INT DEFAULT 0
);
CREATE TABLE Casus (
  CaseID       INTEGER PRIMARY KEY AUTOINCREMENT,
  RefPatID     INT REFERENCES Patient (PatID) ON DELETE CASCADE,
  RefModelID   INT REFERENCES Model (ModelID) ON DELETE CASCADE,
  RefCaseDiaID INT REFERENCES Diagram (DiagramID),
  CaseDate     TEXT,
  CaseDesc     TEXT,
  ModelXML     TEXT,
  HideCasus    INT DEFAULT 0
);
