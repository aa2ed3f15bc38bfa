-- Reporting database views. {{0}} database.
USE [{0}]
GO

