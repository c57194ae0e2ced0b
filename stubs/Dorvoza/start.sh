#!/bin/bash
# Stand-in for the host program's start: builds the host and the plug-in into run/ (repo root), makes the
# SQLite database from the shipped DDL and Settings.xml when they are missing, then runs the host from
# run/ (under xvfb-run when there is no display). Arguments go to the host, e.g. /user=admin /pass=admin.
root=$(cd "$(dirname "$0")/../.." && pwd)
app=$root/stubs/Dorvoza/App/Dorvoza.csproj
dotnet build "$app" -nologo -v q || exit 1
out=$(dotnet msbuild "$app" -nologo -getProperty:TargetDir)
mkdir -p "$root/run" && cp -a "$out". "$root/run/" || exit 1

cfg=${XDG_CONFIG_HOME:-$HOME/.config}/Sysatro/MwPharm++
db=$cfg/MwPharm.db
ddl=$root/run/PlugIns/MwPharm/Export/DDL-SQLite
mkdir -p "$cfg"
if [ ! -f "$db" ] && [ -f "$ddl/2-Create.sql" ]; then
    rm -f "$db.new"
    for f in 2-Create 3-Constraint 4-Index; do
        [ ! -f "$ddl/$f.sql" ] || sqlite3 "$db.new" < "$ddl/$f.sql"
    done
    sqlite3 "$db.new" "INSERT INTO MwpUser (FullName, UserName, PassWord, UserLevel) VALUES ('Administrator', 'admin', 'admin', 3);" \
        && mv "$db.new" "$db"
fi
if [ ! -f "$cfg/Settings.xml" ]; then
    printf '<?xml version="1.0" encoding="utf-8"?>\n<Settings>\n  <Connect>Driver=SQLite3;Database=%s</Connect>\n</Settings>\n' "$db" > "$cfg/Settings.xml"
fi

cd "$root/run" || exit 1
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then exec xvfb-run -a mono Dorvoza.exe "$@"; fi
exec mono Dorvoza.exe "$@"
