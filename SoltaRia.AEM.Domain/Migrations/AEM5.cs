/*
 * Moves each book's file location out of the Book table into a new BookFile table that links a
 * book to a drive, and adds three text columns of up to 30 characters to Book. Up creates
 * BookFile, copies existing locations into it, and only then drops the old Book columns; Down
 * works in the reverse order. Deleting a Drive or a Book also deletes its BookFile rows through
 * the cascading foreign keys.
 */
namespace SoltaRia.AEM.Domain.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AEM5 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Book", "LCCN", c => c.String(maxLength: 30));
            AddColumn("dbo.Book", "LcCall", c => c.String(maxLength: 30));
            AddColumn("dbo.Book", "Dewey", c => c.String(maxLength: 30));
            CreateTable(
                "dbo.BookFile",
                c => new
                    {
                        BookFileId = c.Guid(nullable: false),
                        Path = c.String(),
                        Size = c.Long(),
                        MD5 = c.String(maxLength: 32),
                        DriveId = c.Guid(nullable: false),
                        BookId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.BookFileId)
                .ForeignKey("dbo.Drive", t => t.DriveId, cascadeDelete: true)
                .ForeignKey("dbo.Book", t => t.BookId, cascadeDelete: true)
                .Index(t => t.DriveId)
                .Index(t => t.BookId);
            
            // Copies a row only for books that have both a Location and a drive. The new
            // BookFileId reuses the BookId, so right after migration a book's file row shares its
            // key; books without a location get no BookFile row.
            Sql(@"INSERT INTO [BookFile] ([BookFileId] ,[Path] ,[Size] ,[DriveId] ,[BookId] ,[MD5]) SELECT  [BookId] ,[Location] ,[Size] ,[DriveIdLocation] ,[BookId] ,[MD5] FROM [Book] WHERE [Location] IS NOT NULL AND [DriveIdLocation] IS NOT NULL;");
            // The BookLocationDrive foreign key has to go first, since SQL Server refuses to drop
            // a column that a constraint still references.
            Sql(@"ALTER TABLE [Book] DROP CONSTRAINT [BookLocationDrive];");
            Sql(@"ALTER TABLE [Book] DROP COLUMN [DriveIdLocation];");
            // Location, MD5 and Size are dropped only after the copy above has read them.
            DropColumn("dbo.Book", "Location");
            DropColumn("dbo.Book", "MD5");
            DropColumn("dbo.Book", "Size");
            DropColumn("dbo.Book", "Foreground");
            DropColumn("dbo.Book", "Background");
            DropColumn("dbo.Book", "Version");
        }
        
        /// <summary>
        /// Re-creates the Book columns dropped by Up and moves each book's file back into them,
        /// then removes what Up added.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Book", "Version", c => c.Int());
            AddColumn("dbo.Book", "Background", c => c.String(maxLength: 50));
            AddColumn("dbo.Book", "Foreground", c => c.String(maxLength: 50));
            AddColumn("dbo.Book", "Size", c => c.Long());
            AddColumn("dbo.Book", "MD5", c => c.String(maxLength: 32));
            AddColumn("dbo.Book", "Location", c => c.String());
            AddColumn("dbo.Book", "DriveIdLocation", c => c.Guid());
            // Recreated under the same name, BookLocationDrive, that Up drops by name.
            AddForeignKey("dbo.Book", "DriveIdLocation", "dbo.Drive", "DriveId", name: "BookLocationDrive");
            // Must run before the BookFile table is dropped below. A book with several files keeps
            // one of them.
            Sql(@"UPDATE [Book] SET [Location] = (SELECT [Path] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId]), [Size] = (SELECT [Size] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId]), [MD5] = (SELECT [MD5] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId]), [DriveIdLocation] = (SELECT [DriveId] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId]);");
            DropColumn("dbo.Book", "Dewey");
            DropColumn("dbo.Book", "LcCall");
            DropColumn("dbo.Book", "LCCN");
            // The foreign keys and indexes of BookFile are removed before the table itself is
            // dropped.
            DropForeignKey("dbo.BookFile", "BookId", "dbo.Book");
            DropForeignKey("dbo.BookFile", "DriveId", "dbo.Drive");
            DropIndex("dbo.BookFile", new[] { "BookId" });
            DropIndex("dbo.BookFile", new[] { "DriveId" });
            DropTable("dbo.BookFile");
        }
    }
}
