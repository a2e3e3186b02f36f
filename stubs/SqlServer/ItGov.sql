-- Stand-in for SQL Server: a small sample of ItGov, the company directory of another application (areas, job
-- descriptions, people of two companies). The SQL Server stand-in loads it beside the program's own schema.
CREATE TABLE ItGov.dbo.Areas (Id INT PRIMARY KEY, Name NVARCHAR(100) NOT NULL, CompanyId INT NOT NULL);
CREATE TABLE ItGov.dbo.JobDescriptions (Id INT PRIMARY KEY, Position NVARCHAR(100) NOT NULL, CompanyId INT NOT NULL);
CREATE TABLE ItGov.dbo.Users (
    Id NVARCHAR(50) PRIMARY KEY,
    FullName NVARCHAR(200) NOT NULL,
    Email NVARCHAR(200) NOT NULL,
    Avatar NVARCHAR(300) NULL,
    EmployeeNumber NVARCHAR(20) NULL,
    AreaId INT NULL,
    JobDescriptionId INT NULL,
    CompanyId INT NOT NULL
);
GO
INSERT INTO ItGov.dbo.Areas (Id, Name, CompanyId) VALUES
    (1, 'Recursos Humanos', 1), (2, 'Tecnología', 1), (3, 'Finanzas', 1), (4, 'Operaciones', 2), (5, 'Ventas', 2);
INSERT INTO ItGov.dbo.JobDescriptions (Id, Position, CompanyId) VALUES
    (1, 'Gerente de Recursos Humanos', 1), (2, 'Desarrolladora', 1), (3, 'Analista Financiero', 1),
    (4, 'Jefe de Operaciones', 2), (5, 'Ejecutiva de Ventas', 2);
INSERT INTO ItGov.dbo.Users (Id, FullName, Email, Avatar, EmployeeNumber, AreaId, JobDescriptionId, CompanyId) VALUES
    ('u-100', 'Laura Méndez', 'laura.mendez@empresa1.test', '/avatars/u-100.png', 'E100', 1, 1, 1),
    ('u-101', 'Carlos Ruiz', 'carlos.ruiz@empresa1.test', '/avatars/u-101.png', 'E101', 2, 2, 1),
    ('u-102', 'Ana Torres', 'ana.torres@empresa1.test', '/avatars/u-102.png', 'E102', 2, 2, 1),
    ('u-103', 'Jorge Díaz', 'jorge.diaz@empresa1.test', '/avatars/u-103.png', 'E103', 3, 3, 1),
    ('u-200', 'Marta Gómez', 'marta.gomez@empresa2.test', '/avatars/u-200.png', 'E200', 4, 4, 2),
    ('u-201', 'Pedro Salas', 'pedro.salas@empresa2.test', '/avatars/u-201.png', 'E201', 5, 5, 2);
GO
