-- BribeNia's log database: loaded by run.sh as MariaDB's root; safe to load again.
CREATE DATABASE IF NOT EXISTS BribeNia;
CREATE USER IF NOT EXISTS 'bribenia'@'localhost' IDENTIFIED BY 'bribenia';
GRANT ALL ON BribeNia.* TO 'bribenia'@'localhost';
USE BribeNia;

CREATE TABLE IF NOT EXISTS ServiceLog (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  RequestUri VARCHAR(255),
  RequestMessage LONGTEXT,
  ResMessage LONGTEXT
);

DELIMITER //
CREATE OR REPLACE PROCEDURE sp_TPA_InsertServiceLog(RequestUri VARCHAR(255), RequestMessage LONGTEXT)
BEGIN
  INSERT INTO ServiceLog (RequestUri, RequestMessage) VALUES (RequestUri, RequestMessage);
  SELECT LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE SP_UpdateLogs(Id INT, ResMessage LONGTEXT)
BEGIN
  UPDATE ServiceLog SET ServiceLog.ResMessage = ResMessage WHERE ServiceLog.Id = Id;
END //
DELIMITER ;
