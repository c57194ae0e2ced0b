-- MwPharm++ tables (MySQL, InnoDB); dates are ISO texts.
CREATE TABLE Patient (
  PatID        INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PatNum       VARCHAR(50),
  PatName      VARCHAR(255),
  PatDob       VARCHAR(30),
  PatSex       INT,
  PatAddress   VARCHAR(255),
  PatZip       VARCHAR(20),
  PatCity      VARCHAR(100),
  PatDoctor    VARCHAR(100),
  PatPhysician VARCHAR(100),
  PatWard      VARCHAR(100),
  PatRoom      VARCHAR(50),
  PatDesc      TEXT,
  DefCaseID    INT,
  Race         INT    DEFAULT 0,
  Bw           DOUBLE DEFAULT 70,
  Bh           DOUBLE DEFAULT 175,
  Ccr          DOUBLE DEFAULT 80,
  LF           DOUBLE DEFAULT 100,
  Term         DOUBLE DEFAULT 40,
  Ccy          DOUBLE DEFAULT 0.8,
  HidePatient  INT    DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE Drug (
  DrugID       INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  DrugName     VARCHAR(255) NOT NULL,
  DrugNameLOC  VARCHAR(255),
  ATCode       VARCHAR(20),
  DrugDesc     TEXT,
  DefModelID   INT,
  LastModified VARCHAR(30),
  HideDrug     INT DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE Diagram (
  DiagramID    INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  HashCode     VARCHAR(32),
  DiagramXML   LONGTEXT
) ENGINE=InnoDB;
CREATE TABLE MwpUser (
  UserID       INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FullName     VARCHAR(255),
  UserName     VARCHAR(50),
  PassWord     VARCHAR(50),
  UserLevel    INT DEFAULT 1,
  HideMwpUser  INT DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE Model (
  ModelID       INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ModelName     VARCHAR(255) NOT NULL,
  RefDrugID     INT,
  RefModDiaID   INT,
  PubMedID      VARCHAR(50),
  ModelDesc     TEXT,
  PopulationXML LONGTEXT,
  HideModel     INT DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE Casus (
  CaseID       INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  RefPatID     INT,
  RefModelID   INT,
  RefCaseDiaID INT,
  CaseDate     VARCHAR(30),
  CaseDesc     TEXT,
  ModelXML     LONGTEXT,
  HideCasus    INT DEFAULT 0
) ENGINE=InnoDB;
