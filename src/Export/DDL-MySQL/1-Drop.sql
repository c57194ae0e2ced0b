DROP TABLE IF EXISTS Casus, Model, MwpUser, Diagram, Drug, Patient;
