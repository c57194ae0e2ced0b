-- SQLite syntax of the data files 5B-Patient ... 5G-Casus: BEGIN TRANSACTION; INSERT INTO T(cols) VALUES(...); COMMIT;
-- Texts in single quotes, NULL as null. Keys are loaded as they are; no key checks while loading.
PRAGMA foreign_keys = OFF;
