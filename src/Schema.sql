-- Tables the program reads.
CREATE TABLE [dbo].[LYY_USERQX] (
    [USERID] nvarchar(50) NOT NULL,
    [CSname] nvarchar(50) NOT NULL,
    [Endtime] nvarchar(200) NULL
);
