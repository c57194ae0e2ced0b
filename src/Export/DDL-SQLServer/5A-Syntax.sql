-- SQL Server syntax of the data files 5B-Patient ... 5G-Casus: SET IDENTITY_INSERT T ON; BEGIN TRANSACTION;
-- INSERT INTO T(cols) VALUES(...); COMMIT TRANSACTION; SET IDENTITY_INSERT T OFF; texts in single quotes, NULL as null.
SET NOCOUNT ON;
GO
