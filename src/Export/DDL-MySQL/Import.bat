@echo off
rem Loads the exported files into the MySQL database MwPharm: Import.bat user [host] (asks the password).
set HOST=%~2
if "%HOST%"=="" set HOST=localhost
copy /b 0-Use.sql+1-Drop.sql+2-Create.sql+5A-Syntax.sql+5B-Patient.sql+5C-Drug.sql+5D-Diagram.sql+5E-MwpUser.sql+5F-Model.sql+5G-Casus.sql+3-Constraint.sql+4-Index.sql Import.sql >nul
mysql --user=%1 --host=%HOST% --password --default-character-set=utf8 < Import.sql
