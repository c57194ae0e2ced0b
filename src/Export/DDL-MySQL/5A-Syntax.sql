-- MySQL syntax of the data files 5B-Patient ... 5G-Casus: SET NAMES 'utf8'; START TRANSACTION; INSERT INTO T(cols) VALUES(...); COMMIT;
-- Texts in single quotes, NULL as null. Keys are loaded as they are; no key checks while loading.
SET FOREIGN_KEY_CHECKS = 0;
