-- The tables of 015's three contexts (ExamContext, MLJobContext, ShareFileContext) in SQLite, which
-- stands in for SQL Server here; run.sh creates App_Data/exams.db, jobs.db and sharefiles.db from it.
-- Columns follow the models as EF6 maps them (the migrations stay for SQL Server).
CREATE TABLE IF NOT EXISTS Exams (
    ID uniqueidentifier NOT NULL PRIMARY KEY, Created datetime NOT NULL, Title nvarchar, Description nvarchar,
    Teacher nvarchar, Substitude nvarchar, Participants nvarchar, LogonAccounts nvarchar, Password nvarchar,
    WhitelistUrlsAsStrings nvarchar, Url nvarchar, Enabled bit NOT NULL);
CREATE TABLE IF NOT EXISTS ExamLogs (
    ID uniqueidentifier NOT NULL PRIMARY KEY, ExamID uniqueidentifier NOT NULL, Username nvarchar,
    Computer nvarchar, UserAction int NOT NULL, Timestamp datetime NOT NULL);
CREATE TABLE IF NOT EXISTS MLJobs (
    ID uniqueidentifier NOT NULL PRIMARY KEY, Title nvarchar NOT NULL, TimeStamp datetime NOT NULL,
    JobType int NOT NULL, ModelType int NOT NULL, Item nvarchar);
CREATE TABLE IF NOT EXISTS MLTasks (
    ID uniqueidentifier NOT NULL PRIMARY KEY, Title nvarchar NOT NULL, Priority int NOT NULL, RunCount int NOT NULL,
    LastRunTime datetime NOT NULL, Status int NOT NULL,
    MLJob_ID uniqueidentifier REFERENCES MLJobs(ID) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS DtoMethods (
    ID uniqueidentifier NOT NULL PRIMARY KEY, ClassName nvarchar NOT NULL, Method nvarchar NOT NULL, Params nvarchar,
    MLTask_ID uniqueidentifier REFERENCES MLTasks(ID) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS ShareFiles (
    ID uniqueidentifier NOT NULL PRIMARY KEY, TimeStamp datetime NOT NULL, Title nvarchar, Mode int NOT NULL,
    Item nvarchar, Path nvarchar, Initiator nvarchar, Files nvarchar);
