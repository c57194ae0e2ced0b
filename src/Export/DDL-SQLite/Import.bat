@echo off
rem Loads the exported files into a new SQLite database: Import.bat [file] (default MwPharm.db).
set DB=%~1
if "%DB%"=="" set DB=MwPharm.db
copy /b 0-Use.sql+1-Drop.sql+2-Create.sql+5A-Syntax.sql+5B-Patient.sql+5C-Drug.sql+5D-Diagram.sql+5E-MwpUser.sql+5F-Model.sql+5G-Casus.sql+3-Constraint.sql+4-Index.sql Import.sql >nul
sqlite3 "%DB%" < Import.sql
