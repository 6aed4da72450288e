-- The Warfarin database: tables and the stored procedures that DataAccessHome calls (MariaDB SQL).
-- Columns of the procedures' results come in the order that DataAccessHome reads them.

CREATE TABLE Person (
    PersonID INT AUTO_INCREMENT PRIMARY KEY,
    UserCode VARCHAR(50) NOT NULL UNIQUE,
    Password VARCHAR(50) NOT NULL,
    FirstName VARCHAR(50) NOT NULL,
    SurName VARCHAR(50) NOT NULL,
    Type VARCHAR(20) NOT NULL
);

CREATE TABLE Patient (
    PatientID INT AUTO_INCREMENT PRIMARY KEY,
    PersonID INT NOT NULL REFERENCES Person (PersonID),
    FirstName VARCHAR(50) NOT NULL,
    SurName VARCHAR(50) NOT NULL,
    Gender VARCHAR(3) NOT NULL,
    Date_of_Birth DATETIME NOT NULL,
    Target_INR_Low DOUBLE NOT NULL,
    Target_INR_High DOUBLE NOT NULL,
    DateOfOperation DATETIME NOT NULL,
    ValveType VARCHAR(50) NOT NULL
);

CREATE TABLE Reading (
    ReadingID INT AUTO_INCREMENT PRIMARY KEY,
    PatientID INT NOT NULL REFERENCES Patient (PatientID),
    ReadingDate DATETIME NOT NULL,
    INR DOUBLE NOT NULL,
    Nominal_INR VARCHAR(4) NOT NULL,
    PDose1 DOUBLE, PDose2 DOUBLE, PDose3 DOUBLE, PDose4 DOUBLE, PDose5 DOUBLE, PDose6 DOUBLE, PDose7 DOUBLE,
    UNIQUE (PatientID, ReadingDate)
);

CREATE TABLE Model (
    ModelID INT AUTO_INCREMENT PRIMARY KEY,
    PatientId INT NOT NULL REFERENCES Patient (PatientID),
    MadeByPerson INT NOT NULL REFERENCES Person (PersonID),
    DateCreated DATETIME NOT NULL,
    DateUpdated DATETIME,
    ModelFileName VARCHAR(100) NOT NULL,
    ModelType VARCHAR(10) NOT NULL,
    Algorithm VARCHAR(100) NOT NULL,
    AccuracyLevel DOUBLE NOT NULL,
    UseInPrediction BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE Attribute (
    AttributeID INT AUTO_INCREMENT PRIMARY KEY,
    ModelID INT NOT NULL REFERENCES Model (ModelID),
    ColumnName VARCHAR(50) NOT NULL,
    AttributeName VARCHAR(50) NOT NULL,
    FunctionName VARCHAR(20) NOT NULL,
    `Interval` INT NOT NULL,
    IsOutput BOOLEAN NOT NULL
);

DELIMITER //

CREATE PROCEDURE GetPassword(IN UserCode VARCHAR(50))
BEGIN
    SELECT p.Password FROM Person p WHERE p.UserCode = UserCode;
END //

CREATE PROCEDURE GetPerson(IN UserCode VARCHAR(50))
BEGIN
    SELECT p.PersonID, p.FirstName, p.SurName, p.Type FROM Person p WHERE p.UserCode = UserCode;
END //

-- ModelCount 0: the person's patients with at least one reading; 1: those with at least one model
CREATE PROCEDURE GetPatientListByPerson(IN PersonID INT, IN ModelCount INT)
BEGIN
    SELECT p.PatientID, p.FirstName, p.SurName, p.Gender, p.Date_of_Birth, p.Target_INR_Low, p.Target_INR_High,
           p.DateOfOperation, p.ValveType
    FROM Patient p
    WHERE p.PersonID = PersonID
      AND ((ModelCount = 0 AND EXISTS (SELECT 1 FROM Reading r WHERE r.PatientID = p.PatientID))
        OR (ModelCount = 1 AND EXISTS (SELECT 1 FROM Model m WHERE m.PatientId = p.PatientID)))
    ORDER BY p.PatientID;
END //

CREATE PROCEDURE GetDosesByPatientAndNoLastReadings(IN PatientID INT, IN NoLastReadings INT)
BEGIN
    SELECT * FROM (
        SELECT r.PatientID, r.ReadingDate, r.INR, r.Nominal_INR,
               r.PDose1, r.PDose2, r.PDose3, r.PDose4, r.PDose5, r.PDose6, r.PDose7,
               p.Gender, p.Date_of_Birth, p.Target_INR_Low, p.Target_INR_High
        FROM Reading r JOIN Patient p ON p.PatientID = r.PatientID
        WHERE r.PatientID = PatientID
        ORDER BY r.ReadingDate DESC
        LIMIT NoLastReadings) LastReadings
    ORDER BY ReadingDate;
END //

CREATE PROCEDURE GetDosesByPatient(IN PatientID INT)
BEGIN
    CALL GetDosesByPatientAndNoLastReadings(PatientID, 2147483647);
END //

CREATE PROCEDURE PatientDoseCount()
BEGIN
    SELECT DISTINCT r.PatientID FROM Reading r ORDER BY r.PatientID;
END //

CREATE PROCEDURE InsertModel(IN PatientID INT, IN MadeByPerson INT, IN ModelFileName VARCHAR(100),
    IN ModelType VARCHAR(10), IN Algorithm VARCHAR(100), IN AccuracyLevel DOUBLE)
BEGIN
    INSERT INTO Model (PatientId, MadeByPerson, DateCreated, ModelFileName, ModelType, Algorithm, AccuracyLevel)
    VALUES (PatientID, MadeByPerson, NOW(), ModelFileName, ModelType, Algorithm, AccuracyLevel);
    SELECT CAST(LAST_INSERT_ID() AS INT) AS ModelID;
END //

CREATE PROCEDURE InsertAttribute(IN ModelID INT, IN ColumnName VARCHAR(50), IN AttributeName VARCHAR(50),
    IN FunctionName VARCHAR(20), IN `Interval` INT, IN IsOutput BOOLEAN)
BEGIN
    INSERT INTO Attribute (ModelID, ColumnName, AttributeName, FunctionName, `Interval`, IsOutput)
    VALUES (ModelID, ColumnName, AttributeName, FunctionName, `Interval`, IsOutput);
END //

CREATE PROCEDURE GetAttributeList(IN ModelID INT)
BEGIN
    SELECT a.ColumnName, a.AttributeName, a.FunctionName, a.`Interval`, a.IsOutput
    FROM Attribute a WHERE a.ModelID = ModelID ORDER BY a.AttributeID;
END //

CREATE PROCEDURE GetModelList(IN PatientID INT)
BEGIN
    SELECT m.ModelID, m.PatientId, p.FirstName, p.SurName, m.MadeByPerson, CONCAT(pe.FirstName, ' ', pe.SurName) AS MadeBy,
           m.DateCreated, m.DateUpdated, m.ModelFileName, m.ModelType, m.Algorithm, m.AccuracyLevel, m.UseInPrediction
    FROM Model m JOIN Patient p ON p.PatientID = m.PatientId JOIN Person pe ON pe.PersonID = m.MadeByPerson
    WHERE m.PatientId = PatientID ORDER BY m.ModelID;
END //

CREATE PROCEDURE GetModel(IN ModelID INT)
BEGIN
    SELECT m.ModelID, m.PatientId, m.MadeByPerson, m.DateCreated, m.DateUpdated, m.ModelFileName, m.ModelType,
           m.Algorithm, m.AccuracyLevel, m.UseInPrediction
    FROM Model m WHERE m.ModelID = ModelID;
END //

CREATE PROCEDURE UpdateModel(IN ModelID INT, IN AccuracyLevel DOUBLE)
BEGIN
    UPDATE Model m SET m.AccuracyLevel = AccuracyLevel, m.DateUpdated = NOW() WHERE m.ModelID = ModelID;
END //

CREATE PROCEDURE UpdateUseInPrediction(IN ModelID INT, IN PatientID INT)
BEGIN
    UPDATE Model m SET m.UseInPrediction = 1 WHERE m.ModelID = ModelID AND m.PatientId = PatientID;
END //

-- A reading Period days after the patient's latest one, its doses going on from that reading's;
-- where a reading stands on that date already, its INR is updated instead.
CREATE PROCEDURE InsertReading(IN PatientID INT, IN Inr DOUBLE, IN Period INT)
BEGIN
    DECLARE latest DATETIME;
    DECLARE nominal VARCHAR(4);
    SET latest = (SELECT MAX(r.ReadingDate) FROM Reading r WHERE r.PatientID = PatientID);
    SET nominal = (SELECT CASE WHEN Inr < p.Target_INR_Low THEN 'Low' WHEN Inr > p.Target_INR_High THEN 'High' ELSE 'In' END
                   FROM Patient p WHERE p.PatientID = PatientID);
    IF EXISTS (SELECT 1 FROM Reading r WHERE r.PatientID = PatientID AND r.ReadingDate = latest + INTERVAL Period DAY) THEN
        UPDATE Reading r SET r.INR = Inr, r.Nominal_INR = nominal
        WHERE r.PatientID = PatientID AND r.ReadingDate = latest + INTERVAL Period DAY;
    ELSE
        INSERT INTO Reading (PatientID, ReadingDate, INR, Nominal_INR, PDose1, PDose2, PDose3, PDose4, PDose5, PDose6, PDose7)
        SELECT PatientID, latest + INTERVAL Period DAY, Inr, nominal, r.PDose1, r.PDose2, r.PDose3, r.PDose4, r.PDose5, r.PDose6, r.PDose7
        FROM Reading r WHERE r.PatientID = PatientID AND r.ReadingDate = latest;
    END IF;
END //

DELIMITER ;
