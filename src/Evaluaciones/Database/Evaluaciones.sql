-- Evaluaciones: tables, catalog rows and stored procedures (T-SQL, batches separated by GO).
-- People, areas and job descriptions are read from ItGov.dbo.*, the company directory of another application.

CREATE TABLE EvaluationTypes (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(100) NOT NULL,
    Description NVARCHAR(500) NULL,
    Icon NVARCHAR(50) NOT NULL,
    Color NVARCHAR(20) NOT NULL,
    Active BIT NOT NULL
);
CREATE TABLE RelationLoads (RelationLoadId INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(100) NOT NULL);
CREATE TABLE EvaluationStatuses (EvaluationStatusId INT PRIMARY KEY, Name NVARCHAR(100) NOT NULL);
CREATE TABLE EvaluationCategories (EvaluationCategoryId INT PRIMARY KEY, Name NVARCHAR(100) NOT NULL);
CREATE TABLE SurveyScales (SurveyScaleId INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(100) NOT NULL);
CREATE TABLE SurveyScaleOptions (
    SurveyScaleOptionId INT IDENTITY(1,1) PRIMARY KEY,
    SurveyScaleId INT NOT NULL REFERENCES SurveyScales (SurveyScaleId),
    Label NVARCHAR(100) NOT NULL,
    Value INT NOT NULL
);
CREATE TABLE Evaluations (
    EvaluationId INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200) NOT NULL,
    Description NVARCHAR(1000) NULL,
    EvaluationTypeId INT NOT NULL,
    RelationLoadId INT NOT NULL,
    DueDate DATETIME NULL,
    EvaluationStatusId INT NOT NULL,
    CompanyId INT NOT NULL,
    CreatedAt DATETIME NOT NULL,
    Duration NVARCHAR(50) NULL,
    CreatedBy NVARCHAR(50) NULL,
    UpdatedAt DATETIME NULL,
    UpdatedBy NVARCHAR(50) NULL
);
CREATE TABLE Surveys (
    SurveyId INT IDENTITY(1,1) PRIMARY KEY,
    Title NVARCHAR(200) NOT NULL,
    Description NVARCHAR(1000) NULL,
    SurveyScaleId INT NOT NULL,
    Active BIT NOT NULL,
    CreatedAt DATETIME NOT NULL,
    EvaluationId INT NOT NULL,
    EstimatedTime NVARCHAR(50) NULL
);
CREATE TABLE CategoryQuestions (
    CategoryQuestionId INT IDENTITY(1,1) PRIMARY KEY,
    EvaluationId INT NOT NULL,
    Name NVARCHAR(200) NOT NULL,
    Description NVARCHAR(1000) NULL,
    ExpectedValue DECIMAL(5,2) NULL
);
CREATE TABLE SurveyQuestions (
    SurveyQuestionId INT IDENTITY(1,1) PRIMARY KEY,
    CategoryQuestionId INT NOT NULL,
    Title NVARCHAR(500) NOT NULL,
    Description NVARCHAR(1000) NULL
);
CREATE TABLE EvaluationUserEvaluations360 (
    EvaluationUserEvaluation360Id INT IDENTITY(1,1) PRIMARY KEY,
    EvaluationId INT NOT NULL,
    EvaluatedUserId NVARCHAR(50) NOT NULL,
    EvaluatorUserId NVARCHAR(50) NOT NULL,
    EvaluationCategoryId INT NOT NULL,
    Finished BIT NOT NULL,
    FinishedDate DATETIME NULL,
    SurveyId INT NULL,
    Comment NVARCHAR(2000) NULL
);
-- An answer belongs to its row: a participant with answers cannot be removed until DeleteResults runs.
CREATE TABLE UserSurveyResponses (
    UserSurveyResponseId INT IDENTITY(1,1) PRIMARY KEY,
    Value INT NOT NULL,
    SurveyQuestionId INT NOT NULL,
    CreatedAt DATETIME NOT NULL,
    EvaluationUserEvaluations360Id INT NOT NULL REFERENCES EvaluationUserEvaluations360 (EvaluationUserEvaluation360Id)
);
GO

INSERT INTO EvaluationTypes (Name, Description, Icon, Color, Active) VALUES
    ('Desempeño', 'Cumplimiento de objetivos y responsabilidades del puesto', 'trending_up', '#1976D2', 1),
    ('Competencias', 'Competencias y comportamientos esperados', 'psychology', '#388E3C', 1),
    ('Liderazgo', 'Habilidades de liderazgo y gestión de equipos', 'groups', '#F57C00', 1);
INSERT INTO RelationLoads (Name) VALUES ('90°'), ('180°'), ('270°'), ('360°');
INSERT INTO EvaluationStatuses (EvaluationStatusId, Name) VALUES (1, 'Borrador'), (2, 'En curso'), (3, 'Finalizada');
INSERT INTO EvaluationCategories (EvaluationCategoryId, Name) VALUES
    (1, 'Autoevaluación'), (2, 'Pares'), (3, 'Colaborador a cargo'), (4, 'Jefe Directo'), (5, 'Cliente Interno');
INSERT INTO SurveyScales (Name) VALUES ('Frecuencia (1 a 5)'), ('Acuerdo (1 a 4)');
INSERT INTO SurveyScaleOptions (SurveyScaleId, Label, Value) VALUES
    (1, 'Nunca', 1), (1, 'Casi nunca', 2), (1, 'A veces', 3), (1, 'Casi siempre', 4), (1, 'Siempre', 5),
    (2, 'Totalmente en desacuerdo', 1), (2, 'En desacuerdo', 2), (2, 'De acuerdo', 3), (2, 'Totalmente de acuerdo', 4);
GO

CREATE PROCEDURE GetAllEvaluations @UserId NVARCHAR(50), @CompanyId INT, @IsAdmin BIT
AS
BEGIN
    SELECT e.*, t.Name AS EvaluationType, s.Name AS EvaluationStatus,
        (SELECT COUNT(DISTINCT r.EvaluatedUserId) FROM EvaluationUserEvaluations360 r WHERE r.EvaluationId = e.EvaluationId) AS Participants,
        (SELECT COALESCE(AVG(CASE WHEN r.Finished = 1 THEN 100.0 ELSE 0 END), 0) FROM EvaluationUserEvaluations360 r WHERE r.EvaluationId = e.EvaluationId) AS Progress
    FROM Evaluations e
    LEFT JOIN EvaluationTypes t ON t.Id = e.EvaluationTypeId
    LEFT JOIN EvaluationStatuses s ON s.EvaluationStatusId = e.EvaluationStatusId
    WHERE e.CompanyId = @CompanyId AND (@IsAdmin = 1 OR e.CreatedBy = @UserId)
    ORDER BY e.EvaluationId DESC;
END
GO

-- An evaluation with the names of its type, relation load (degrees) and status, as EvaluationDTO reads them.
CREATE VIEW EvaluationHeaders AS
    SELECT e.EvaluationId, e.Name AS EvaluationName, e.Description AS EvaluationDescription, t.Name AS EvaluationType,
        l.Name AS EvaluationDegrees, s.Name AS EvaluationStatus, e.DueDate, e.Duration, e.RelationLoadId
    FROM Evaluations e
    LEFT JOIN EvaluationTypes t ON t.Id = e.EvaluationTypeId
    LEFT JOIN RelationLoads l ON l.RelationLoadId = e.RelationLoadId
    LEFT JOIN EvaluationStatuses s ON s.EvaluationStatusId = e.EvaluationStatusId;
GO

-- The evaluations in which the user evaluates someone, counted over the user's rows.
CREATE PROCEDURE GetMyEvaluations @UserId NVARCHAR(50)
AS
BEGIN
    SELECT h.*, COUNT(*) AS CountEvaluations, COUNT(CASE WHEN r.Finished = 1 THEN 1 END) AS FinishedCount,
        AVG(CASE WHEN r.Finished = 1 THEN 100.0 ELSE 0 END) AS ProgressPercentage
    FROM EvaluationHeaders h
    JOIN EvaluationUserEvaluations360 r ON r.EvaluationId = h.EvaluationId AND r.EvaluatorUserId = @UserId
    GROUP BY h.EvaluationId, h.EvaluationName, h.EvaluationDescription, h.EvaluationType, h.EvaluationDegrees,
        h.EvaluationStatus, h.DueDate, h.Duration, h.RelationLoadId;
END
GO

-- One evaluation over the user's rows, or over all its rows when @UserId is NULL.
CREATE PROCEDURE GetMyEvaluationById @UserId NVARCHAR(50), @EvaluationId INT
AS
BEGIN
    SELECT h.*, COUNT(r.EvaluationUserEvaluation360Id) AS CountEvaluations, COUNT(CASE WHEN r.Finished = 1 THEN 1 END) AS FinishedCount,
        COALESCE(AVG(CASE WHEN r.Finished = 1 THEN 100.0 WHEN r.Finished = 0 THEN 0 END), 0) AS ProgressPercentage
    FROM EvaluationHeaders h
    LEFT JOIN EvaluationUserEvaluations360 r ON r.EvaluationId = h.EvaluationId AND (@UserId IS NULL OR r.EvaluatorUserId = @UserId)
    WHERE h.EvaluationId = @EvaluationId
    GROUP BY h.EvaluationId, h.EvaluationName, h.EvaluationDescription, h.EvaluationType, h.EvaluationDegrees,
        h.EvaluationStatus, h.DueDate, h.Duration, h.RelationLoadId;
END
GO

CREATE PROCEDURE GetEvaluationById @EvaluationId INT
AS
BEGIN
    SELECT h.*, COUNT(r.EvaluationUserEvaluation360Id) AS CountEvaluations, COUNT(CASE WHEN r.Finished = 1 THEN 1 END) AS FinishedCount,
        COALESCE(AVG(CASE WHEN r.Finished = 1 THEN 100.0 WHEN r.Finished = 0 THEN 0 END), 0) AS ProgressPercentage
    FROM EvaluationHeaders h
    LEFT JOIN EvaluationUserEvaluations360 r ON r.EvaluationId = h.EvaluationId
    WHERE h.EvaluationId = @EvaluationId
    GROUP BY h.EvaluationId, h.EvaluationName, h.EvaluationDescription, h.EvaluationType, h.EvaluationDegrees,
        h.EvaluationStatus, h.DueDate, h.Duration, h.RelationLoadId;
END
GO

-- The rows that the user answers, with the person evaluated.
CREATE PROCEDURE GetUsersToEvaluate @EvaluationId INT, @UserId NVARCHAR(50)
AS
BEGIN
    SELECT r.EvaluationUserEvaluation360Id, u.FullName, a.Name AS Area, j.Position, u.Avatar,
        r.Finished, r.FinishedDate, c.Name AS EvaluationCategory
    FROM EvaluationUserEvaluations360 r
    JOIN ItGov.dbo.Users u ON u.Id = r.EvaluatedUserId
    LEFT JOIN ItGov.dbo.Areas a ON a.Id = u.AreaId
    LEFT JOIN ItGov.dbo.JobDescriptions j ON j.Id = u.JobDescriptionId
    LEFT JOIN EvaluationCategories c ON c.EvaluationCategoryId = r.EvaluationCategoryId
    WHERE r.EvaluationId = @EvaluationId AND r.EvaluatorUserId = @UserId;
END
GO

-- One row per person evaluated; UserEvaluatorId is that person's user id.
CREATE PROCEDURE GetEvaluationParticipants @EvaluationId INT
AS
BEGIN
    SELECT u.FullName, u.Avatar, u.Email, u.EmployeeNumber, j.Position, u.Id AS UserEvaluatorId,
        CASE WHEN COUNT(CASE WHEN r.Finished = 1 THEN 1 END) = COUNT(*) THEN 'Completado'
            WHEN COUNT(CASE WHEN r.Finished = 1 THEN 1 END) > 0 THEN 'En proceso'
            ELSE 'Pendiente' END AS Estado,
        AVG(CASE WHEN r.Finished = 1 THEN 100.0 ELSE 0 END) AS Progreso
    FROM EvaluationUserEvaluations360 r
    JOIN ItGov.dbo.Users u ON u.Id = r.EvaluatedUserId
    LEFT JOIN ItGov.dbo.JobDescriptions j ON j.Id = u.JobDescriptionId
    WHERE r.EvaluationId = @EvaluationId
    GROUP BY u.Id, u.FullName, u.Avatar, u.Email, u.EmployeeNumber, j.Position;
END
GO

CREATE PROCEDURE GetEvaluationRelations @EvaluationId INT
AS
BEGIN
    SELECT r.EvaluationUserEvaluation360Id,
        CASE WHEN r.Finished = 1 THEN 'Completado' ELSE 'Pendiente' END AS Estado,
        CASE WHEN r.Finished = 1 THEN 100 ELSE 0 END AS Progreso,
        ev.FullName AS Evaluador, ev.Avatar AS EvaluadorAvatar, ev.Email AS EvaluadorMail,
        ed.FullName AS Evaluado, ed.Avatar AS EvaluadoAvatar, ed.Email AS EvaluadoMail,
        c.Name AS TipoRelacion, e.RelationLoadId
    FROM EvaluationUserEvaluations360 r
    JOIN Evaluations e ON e.EvaluationId = r.EvaluationId
    LEFT JOIN ItGov.dbo.Users ev ON ev.Id = r.EvaluatorUserId
    LEFT JOIN ItGov.dbo.Users ed ON ed.Id = r.EvaluatedUserId
    LEFT JOIN EvaluationCategories c ON c.EvaluationCategoryId = r.EvaluationCategoryId
    WHERE r.EvaluationId = @EvaluationId;
END
GO

-- The answers of the rows in which the user takes part, evaluated or evaluator.
CREATE PROCEDURE DeleteResults @UserId NVARCHAR(50), @EvaluationId INT
AS
BEGIN
    DELETE FROM UserSurveyResponses WHERE EvaluationUserEvaluations360Id IN (
        SELECT r.EvaluationUserEvaluation360Id FROM EvaluationUserEvaluations360 r
        WHERE r.EvaluationId = @EvaluationId AND (r.EvaluatedUserId = @UserId OR r.EvaluatorUserId = @UserId));
END
GO

CREATE PROCEDURE GetNotInEvaluation @EvaluationId INT, @CompanyId INT
AS
BEGIN
    SELECT u.FullName, u.Avatar, u.Email, u.EmployeeNumber, j.Position, u.Id AS UserEvaluatorId
    FROM ItGov.dbo.Users u
    LEFT JOIN ItGov.dbo.JobDescriptions j ON j.Id = u.JobDescriptionId
    WHERE u.CompanyId = @CompanyId AND NOT EXISTS (
        SELECT 1 FROM EvaluationUserEvaluations360 r
        WHERE r.EvaluationId = @EvaluationId AND (r.EvaluatedUserId = u.Id OR r.EvaluatorUserId = u.Id));
END
GO

-- @UsersToInsert: user ids joined by commas. Each listed user of the company not yet in the evaluation gets
-- the self-evaluation row; returns the ids of the listed users' self-evaluation rows.
CREATE PROCEDURE InsertParticipant @EvaluationId INT, @CompanyId INT, @UsersToInsert NVARCHAR(4000)
AS
BEGIN
    INSERT INTO EvaluationUserEvaluations360 (EvaluationId, EvaluatedUserId, EvaluatorUserId, EvaluationCategoryId, Finished, SurveyId)
    SELECT @EvaluationId, u.Id, u.Id, 1, 0, (SELECT MAX(s.SurveyId) FROM Surveys s WHERE s.EvaluationId = @EvaluationId)
    FROM ItGov.dbo.Users u
    WHERE u.CompanyId = @CompanyId AND CONCAT(',', @UsersToInsert, ',') LIKE CONCAT('%,', u.Id, ',%')
        AND NOT EXISTS (SELECT 1 FROM EvaluationUserEvaluations360 r WHERE r.EvaluationId = @EvaluationId AND r.EvaluatedUserId = u.Id);
    SELECT r.EvaluationUserEvaluation360Id FROM EvaluationUserEvaluations360 r
    WHERE r.EvaluationId = @EvaluationId AND r.EvaluationCategoryId = 1 AND r.EvaluatedUserId = r.EvaluatorUserId
        AND CONCAT(',', @UsersToInsert, ',') LIKE CONCAT('%,', r.EvaluatedUserId, ',%');
END
GO

-- One row to answer: its detail, the evaluation's questions with this row's answers, the survey scale's options.
CREATE PROCEDURE GetSurvey360 @EvaluationUserEvaluation360Id INT
AS
BEGIN
    SELECT r.SurveyId, r.EvaluationUserEvaluation360Id AS UserSurveyId, e.Name AS Evaluation, u.FullName, j.Position, u.Avatar,
        c.Name AS EvaluationCategory, s.Title AS SurveyName, r.Comment, r.Finished, r.FinishedDate
    FROM EvaluationUserEvaluations360 r
    JOIN Evaluations e ON e.EvaluationId = r.EvaluationId
    LEFT JOIN Surveys s ON s.SurveyId = r.SurveyId
    LEFT JOIN ItGov.dbo.Users u ON u.Id = r.EvaluatedUserId
    LEFT JOIN ItGov.dbo.JobDescriptions j ON j.Id = u.JobDescriptionId
    LEFT JOIN EvaluationCategories c ON c.EvaluationCategoryId = r.EvaluationCategoryId
    WHERE r.EvaluationUserEvaluation360Id = @EvaluationUserEvaluation360Id;

    SELECT q.SurveyQuestionId, q.Title, q.Description, a.UserSurveyResponseId, a.Value
    FROM EvaluationUserEvaluations360 r
    JOIN CategoryQuestions cq ON cq.EvaluationId = r.EvaluationId
    JOIN SurveyQuestions q ON q.CategoryQuestionId = cq.CategoryQuestionId
    LEFT JOIN UserSurveyResponses a ON a.SurveyQuestionId = q.SurveyQuestionId AND a.EvaluationUserEvaluations360Id = r.EvaluationUserEvaluation360Id
    WHERE r.EvaluationUserEvaluation360Id = @EvaluationUserEvaluation360Id
    ORDER BY cq.CategoryQuestionId, q.SurveyQuestionId;

    SELECT o.SurveyScaleOptionId AS SurveyScalaOptionId, o.Value, o.Label
    FROM EvaluationUserEvaluations360 r
    JOIN Surveys s ON s.SurveyId = r.SurveyId
    JOIN SurveyScaleOptions o ON o.SurveyScaleId = s.SurveyScaleId
    WHERE r.EvaluationUserEvaluation360Id = @EvaluationUserEvaluation360Id
    ORDER BY o.Value;
END
GO

-- Categories with their questions (a category without questions included), split on SurveyQuestionId.
CREATE PROCEDURE GetTemplate @EvaluationId INT
AS
BEGIN
    SELECT cq.CategoryQuestionId, cq.EvaluationId, cq.Name, cq.Description, cq.ExpectedValue,
        q.SurveyQuestionId, q.Title, q.Description, NULL AS UserSurveyResponseId, NULL AS Value
    FROM CategoryQuestions cq
    LEFT JOIN SurveyQuestions q ON q.CategoryQuestionId = cq.CategoryQuestionId
    WHERE cq.EvaluationId = @EvaluationId
    ORDER BY cq.CategoryQuestionId, q.SurveyQuestionId;
END
GO

-- The person, the average answer about them, and how many of their evaluators finished.
CREATE PROCEDURE GetSurveyResultHeader @EvaluationId INT, @UserId NVARCHAR(50)
AS
BEGIN
    SELECT u.Avatar, u.FullName, a.Name AS Area, j.Position, u.EmployeeNumber
    FROM ItGov.dbo.Users u
    LEFT JOIN ItGov.dbo.Areas a ON a.Id = u.AreaId
    LEFT JOIN ItGov.dbo.JobDescriptions j ON j.Id = u.JobDescriptionId
    WHERE u.Id = @UserId;

    SELECT COALESCE(AVG(CAST(a.Value AS FLOAT)), 0) AS Average
    FROM UserSurveyResponses a
    JOIN EvaluationUserEvaluations360 r ON r.EvaluationUserEvaluation360Id = a.EvaluationUserEvaluations360Id
    WHERE r.EvaluationId = @EvaluationId AND r.EvaluatedUserId = @UserId;

    SELECT COUNT(*) AS Evaluators, COALESCE(AVG(CASE WHEN r.Finished = 1 THEN 100.0 ELSE 0 END), 0) AS CompletitionValue
    FROM EvaluationUserEvaluations360 r
    WHERE r.EvaluationId = @EvaluationId AND r.EvaluatedUserId = @UserId;
END
GO

-- Per competency: the average answer about the user from the rows of one relation category.
CREATE PROCEDURE GetEvaluationsAvgByEvaluationCategoryId @EvaluationId INT, @UserId NVARCHAR(50), @EvaluationCategoryId INT
AS
BEGIN
    SELECT cq.Name AS Title, AVG(CAST(a.Value AS FLOAT)) AS Value, cq.ExpectedValue
    FROM CategoryQuestions cq
    JOIN SurveyQuestions q ON q.CategoryQuestionId = cq.CategoryQuestionId
    JOIN UserSurveyResponses a ON a.SurveyQuestionId = q.SurveyQuestionId
    JOIN EvaluationUserEvaluations360 r ON r.EvaluationUserEvaluation360Id = a.EvaluationUserEvaluations360Id
    WHERE cq.EvaluationId = @EvaluationId AND r.EvaluatedUserId = @UserId AND r.EvaluationCategoryId = @EvaluationCategoryId
    GROUP BY cq.CategoryQuestionId, cq.Name, cq.ExpectedValue;
END
GO

-- Per relation category and question: the average answer about the user and how many of those evaluators finished.
CREATE PROCEDURE GetEvaluationAvg @EvaluationId INT, @UserId NVARCHAR(50)
AS
BEGIN
    SELECT q.Title, COALESCE(AVG(CAST(a.Value AS FLOAT)), 0) AS Value, r.EvaluationCategoryId, c.Name AS EvaluationCategory,
        COUNT(DISTINCT r.EvaluationUserEvaluation360Id) AS Evaluadores,
        COUNT(DISTINCT CASE WHEN r.Finished = 1 THEN r.EvaluationUserEvaluation360Id END) AS Completados,
        COUNT(DISTINCT CASE WHEN r.Finished = 1 THEN r.EvaluationUserEvaluation360Id END) * 100.0
            / COUNT(DISTINCT r.EvaluationUserEvaluation360Id) AS PorcentajeCompletado
    FROM EvaluationUserEvaluations360 r
    LEFT JOIN EvaluationCategories c ON c.EvaluationCategoryId = r.EvaluationCategoryId
    JOIN CategoryQuestions cq ON cq.EvaluationId = r.EvaluationId
    JOIN SurveyQuestions q ON q.CategoryQuestionId = cq.CategoryQuestionId
    LEFT JOIN UserSurveyResponses a ON a.EvaluationUserEvaluations360Id = r.EvaluationUserEvaluation360Id AND a.SurveyQuestionId = q.SurveyQuestionId
    WHERE r.EvaluationId = @EvaluationId AND r.EvaluatedUserId = @UserId
    GROUP BY r.EvaluationCategoryId, c.Name, q.SurveyQuestionId, q.Title
    ORDER BY r.EvaluationCategoryId, q.SurveyQuestionId;
END
GO

CREATE PROCEDURE GetComments @EvaluationId INT, @UserId NVARCHAR(50)
AS
BEGIN
    SELECT r.Comment, c.Name AS EvaluationCategory
    FROM EvaluationUserEvaluations360 r
    LEFT JOIN EvaluationCategories c ON c.EvaluationCategoryId = r.EvaluationCategoryId
    WHERE r.EvaluationId = @EvaluationId AND r.EvaluatedUserId = @UserId AND r.Comment IS NOT NULL AND r.Comment <> '';
END
GO
