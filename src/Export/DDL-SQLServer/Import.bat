@echo off
rem Loads the exported files into the SQL Server database MwPharm: Import.bat [server] (Windows login).
set SRV=%~1
if "%SRV%"=="" set SRV=localhost
sqlcmd -S %SRV% -E -b -i 0-Use.sql,1-Drop.sql,2-Create.sql,5A-Syntax.sql,5B-Patient.sql,5C-Drug.sql,5D-Diagram.sql,5E-MwpUser.sql,5F-Model.sql,5G-Casus.sql,3-Constraint.sql,4-Index.sql
