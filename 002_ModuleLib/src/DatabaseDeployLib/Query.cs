/*
 * Holds raw SQL scripts as static strings for the deploy process to run. One drops the full-text
 * index on tHdTicketApproval if it exists. The other converts tHdTicket.FullTextSearch from
 * varchar to nvarchar(max).
 */
namespace DatabaseDeployLib
{
    class Query
    {
        public static string DroptHdTicketApprovalFTIDX = @"IF EXISTS (SELECT 1 FROM sys.tables t INNER JOIN sys.fulltext_indexes fi ON t.[object_id] = fi.[object_id] WHERE t.name='tHdTicketApproval')
    DROP FULLTEXT INDEX ON tHdTicketApproval";

        /// <summary>
        /// The column leaves the full-text index before its type is changed. It is then re-added
        /// with the LCID of the server's default language, spliced in as text through dynamic SQL.
        /// </summary>
        public static string AltertHdTicketFullTextSearchToNvarchar =
@"IF exists (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='tHdTicket' AND COLUMN_NAME='FullTextSearch' and DATA_TYPE='varchar')
BEGIN
	DECLARE @IsFulltextIndexed INT;
	SELECT @IsFulltextIndexed = COLUMNPROPERTY(OBJECT_ID('dbo.tHdTicket'), 'FullTextSearch', 'IsFulltextIndexed')
	IF (@IsFulltextIndexed = 1)
	BEGIN
		ALTER FULLTEXT INDEX ON tHdTicket DROP(FullTextSearch);
	END
	ALTER TABLE tHdTicket ALTER COLUMN FullTextSearch nvarchar(max);
	IF (@IsFulltextIndexed = 1)
	BEGIN
		DECLARE @languageLCID int;
		SELECT TOP 1 @languageLCID = lcid from syslanguages where langid = @@DEFAULT_LANGID;
		DECLARE @addFTS nvarchar(MAX);
		SET @addFTS = N'ALTER FULLTEXT INDEX ON tHdTicket ADD (FullTextSearch LANGUAGE ' + CAST(@languageLCID AS nvarchar) + N') ';
		EXECUTE sp_executesql @addFTS;
	END
END";
    }
}
