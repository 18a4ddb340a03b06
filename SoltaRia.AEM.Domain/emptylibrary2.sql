-- The empty library as it stood before the AEM5 migration: a program copies it to start a library
-- and the constructor of BookLibraryEntities upgrades it. One statement ends at each semicolon.
CREATE TABLE [Drive] ([DriveId] uniqueidentifier NOT NULL, [Serial] nvarchar(100) NULL, [Name] nvarchar(100) NULL, [Letter] nvarchar(100) NULL, [Type] nvarchar(100) NULL,
    CONSTRAINT [PK_Drive] PRIMARY KEY ([DriveId]));
CREATE TABLE [Publisher] ([PublisherId] uniqueidentifier NOT NULL, [Name] nvarchar(255) NOT NULL, [Image] image NULL, [About] ntext NULL,
    CONSTRAINT [PK_Publisher] PRIMARY KEY ([PublisherId]));
CREATE TABLE [Series] ([SeriesId] uniqueidentifier NOT NULL, [Name] nvarchar(255) NOT NULL, [Image] image NULL, [About] ntext NULL,
    CONSTRAINT [PK_Series] PRIMARY KEY ([SeriesId]));
CREATE TABLE [Author] ([AuthorId] uniqueidentifier NOT NULL, [Name] nvarchar(255) NOT NULL, [Image] image NULL, [About] ntext NULL,
    CONSTRAINT [PK_Author] PRIMARY KEY ([AuthorId]));
CREATE TABLE [Tag] ([TagId] uniqueidentifier NOT NULL, [Name] nvarchar(255) NOT NULL, [Image] image NULL, [About] ntext NULL,
    CONSTRAINT [PK_Tag] PRIMARY KEY ([TagId]));
CREATE TABLE [Genre] ([GenreId] uniqueidentifier NOT NULL, [Name] nvarchar(255) NOT NULL, [Image] image NULL, [About] ntext NULL, [ParentGenreId] uniqueidentifier NULL,
    CONSTRAINT [PK_Genre] PRIMARY KEY ([GenreId]),
    CONSTRAINT [FK_Genre_ParentGenre] FOREIGN KEY ([ParentGenreId]) REFERENCES [Genre] ([GenreId]));
CREATE TABLE [Book] ([BookId] uniqueidentifier NOT NULL, [PublisherId] uniqueidentifier NULL, [SeriesId] uniqueidentifier NULL,
    [Title] nvarchar(255) NOT NULL, [SubTitle] nvarchar(255) NULL, [PublishDate] datetime NULL, [Language] nvarchar(40) NULL, [Pages] int NOT NULL,
    [ISBN10] nvarchar(20) NULL, [ISBN13] nvarchar(20) NULL, [Binding] nvarchar(100) NULL, [Edition] smallint NULL,
    [Height] float NULL, [Width] float NULL, [Lenght] float NULL, [Weight] nvarchar(100) NULL, [Price] nvarchar(10) NULL,
    [Link] ntext NULL, [FrontCover] ntext NULL, [BackCover] ntext NULL, [DateAdd] datetime NULL, [DateLastAccess] datetime NULL, [Rating] smallint NULL,
    [Custom1] ntext NULL, [Custom2] ntext NULL, [Custom3] ntext NULL, [Custom4] ntext NULL, [Custom5] ntext NULL,
    [DriveIdFrontCover] uniqueidentifier NULL, [DriveIdBackCover] uniqueidentifier NULL,
    [Thumb] image NULL, [TOC] ntext NULL, [Description] ntext NULL,
    [Location] ntext NULL, [MD5] nvarchar(32) NULL, [Size] bigint NULL, [DriveIdLocation] uniqueidentifier NULL,
    [Foreground] nvarchar(50) NULL, [Background] nvarchar(50) NULL, [Version] int NULL,
    CONSTRAINT [PK_Book] PRIMARY KEY ([BookId]),
    CONSTRAINT [FK_Book_Publisher] FOREIGN KEY ([PublisherId]) REFERENCES [Publisher] ([PublisherId]),
    CONSTRAINT [FK_Book_Series] FOREIGN KEY ([SeriesId]) REFERENCES [Series] ([SeriesId]),
    CONSTRAINT [FK_Book_DriveFrontCover] FOREIGN KEY ([DriveIdFrontCover]) REFERENCES [Drive] ([DriveId]),
    CONSTRAINT [FK_Book_DriveBackCover] FOREIGN KEY ([DriveIdBackCover]) REFERENCES [Drive] ([DriveId]),
    CONSTRAINT [BookLocationDrive] FOREIGN KEY ([DriveIdLocation]) REFERENCES [Drive] ([DriveId]));
CREATE TABLE [AuthorBook] ([BookId] uniqueidentifier NOT NULL, [AuthorId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_AuthorBook] PRIMARY KEY ([BookId], [AuthorId]),
    CONSTRAINT [FK_AuthorBook_Book] FOREIGN KEY ([BookId]) REFERENCES [Book] ([BookId]) ON DELETE CASCADE,
    CONSTRAINT [FK_AuthorBook_Author] FOREIGN KEY ([AuthorId]) REFERENCES [Author] ([AuthorId]) ON DELETE CASCADE);
CREATE TABLE [GenreBook] ([BookId] uniqueidentifier NOT NULL, [GenreId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_GenreBook] PRIMARY KEY ([BookId], [GenreId]),
    CONSTRAINT [FK_GenreBook_Book] FOREIGN KEY ([BookId]) REFERENCES [Book] ([BookId]) ON DELETE CASCADE,
    CONSTRAINT [FK_GenreBook_Genre] FOREIGN KEY ([GenreId]) REFERENCES [Genre] ([GenreId]) ON DELETE CASCADE);
CREATE TABLE [TagBook] ([BookId] uniqueidentifier NOT NULL, [TagId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_TagBook] PRIMARY KEY ([BookId], [TagId]),
    CONSTRAINT [FK_TagBook_Book] FOREIGN KEY ([BookId]) REFERENCES [Book] ([BookId]) ON DELETE CASCADE,
    CONSTRAINT [FK_TagBook_Tag] FOREIGN KEY ([TagId]) REFERENCES [Tag] ([TagId]) ON DELETE CASCADE);
