/*
 * Builds and returns one T-SQL update script for the web-client plugin's database. The script
 * creates its module tables only when they are missing. It drops and recreates each stored
 * procedure and function, so a rerun replaces them. Install, update and removal procedures share
 * the installed-module, object-type and custom-code tables, and removal clears rights, policy
 * object types and mappings keyed by the module code. GO lines are batch separators understood by
 * client tools rather than by the server, so whatever runs this text has to split it at those
 * lines.
 */
namespace WebClientPlugin {
    /// <summary>
    /// Holds no state, and its one static method returns a fixed script, so every call gives the
    /// same text and no instance is needed. In that script, module rights get knots below the
    /// plugin's own knot. Suppose the knot is '500' and its children run from '500.1' to '500.5'.
    /// WO_UserRoles_GetEmptyKnotLevel then finds a maximum of 5, which is under 1000, and returns
    /// '500.1000'. Once a right with that knot exists, the next call returns '500.1001'.
    /// </summary>
    internal class DbUpdate {
        /// <summary>
        /// Обновление базы
        /// </summary>
        public static string GetPluginDbUpdateString() {
            // This is a verbatim literal, so backslashes, such as the one CHARINDEX searches for,
            // reach the server as written, and any double quote added to the script must be
            // doubled. Inside its dynamic SQL, the script doubles single quotes and escapes
            // closing brackets with REPLACE before it splices names in. The version test repeated
            // throughout reads the first two characters of productversion. For example, '10.50…'
            // gives 10, which is above 8, so EXECUTE AS SELF and GRANT EXEC TO are used. '8.00…'
            // gives '8.', then 8, which selects the per-object GRANT loop instead.
            string rs = @"
-----------------------------------------------------------------
/* Модули веб-клиента */
if not exists ( Select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules' ))
	Create table dbo.WO_InstalledModules
	(
		id uniqueidentifier,
		code nvarchar(200) collate database_default Primary key,
		name nvarchar(200) collate database_default,
		descr nvarchar(1000) collate database_default,
		ver nvarchar(50) collate database_default,
		appver nvarchar(50) collate database_default,
		dtcreation datetime,
		creatorid uniqueidentifier,
		dbname nvarchar(200) collate database_default,
		dbuserlogin nvarchar(200) collate database_default,
		dbuserpass nvarchar(256) collate database_default,
		dblastupdatefile nvarchar(300) collate database_default,
		wwwrelativepath nvarchar(300) collate database_default,
		manifest ntext collate database_default,
		isenabled bit
	)
GO

/* Типы связанных объектов правовой политики с модулями веб-клиента */
if not exists ( Select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_ObjectTypes' ))
	Create table dbo.WO_InstalledModules_ObjectTypes
	(		
		modulecode nvarchar(200) collate database_default,
		objectcode nvarchar(200) collate database_default,
        objectcodefull nvarchar(200) collate database_default
	)
GO

/* Кастомные привилегии модулей. Привязки кодов к идентификаторам */
if not exists ( Select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_CustomCodeHash' ))
    Create table dbo.WO_InstalledModules_CustomCodeHash
    (
        modulecode nvarchar(200) collate database_default,
        basiccode nvarchar(200) collate database_default,
        customcode nvarchar(400) collate database_default,
        customid uniqueidentifier,
        type int
    )
GO

if not exists (select * from dbo.sysindexes where name = N'idx_wo_codehash' and id = object_id(N'dbo.WO_InstalledModules_CustomCodeHash'))
    CREATE INDEX idx_wo_codehash ON dbo.WO_InstalledModules_CustomCodeHash([modulecode], [customcode]) WITH FILLFACTOR = 80 ON [PRIMARY]
GO

/* Динамические методы модулей веб-клиента */
if not exists ( Select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_DynamicMethods' ))
	Create table dbo.WO_InstalledModules_DynamicMethods
	(
		id uniqueidentifier primary key,
		modulecode nvarchar(200) collate database_default,		
		moduleversion nvarchar(50) collate database_default,
		name nvarchar(200) collate database_default,
		descr nvarchar(1000) collate database_default,
		[type] int,		
		executor nvarchar(500) collate database_default,
		inputparams ntext collate database_default,
		outputparams ntext collate database_default,
		lastupdatetime datetime,		
		imagedata ntext collate database_default		
	)
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_Get' ))
	Drop procedure dbo.WO_InstalledModules_Get
GO

Create procedure dbo.WO_InstalledModules_Get
	@modulecode nvarchar(200) = null
as
begin
	
	Select id, code, name, descr, ver, appver, dtcreation, creatorid, dbname, dbuserlogin, dbuserpass, dblastupdatefile, wwwrelativepath, manifest, isenabled
	From WO_InstalledModules
	Where (isenabled = 1) 
		and ((code like @modulecode) or (@modulecode is null))
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_Add' ))
	Drop procedure dbo.WO_InstalledModules_Add
GO

Create procedure dbo.WO_InstalledModules_Add
	@modulecode nvarchar(200),
	@name nvarchar(200),
	@descr nvarchar(1000) = '',
	@ver nvarchar(50),
	@appver nvarchar(50),
	@creatorid uniqueidentifier,
	@dbname nvarchar(200),
	@dbuserlogin nvarchar(200),
	@dbuserpass nvarchar(256),
	@dblastupdatefile nvarchar(300),
	@wwwrelativepath nvarchar(300),
	@manifest ntext
as
begin
	
	if exists ( select code from dbo.WO_InstalledModules where code like @modulecode ) begin
		
		Select 0
		
	end else begin 
	
		Insert into dbo.WO_InstalledModules ( id, code, name, descr, ver, appver, dtcreation, creatorid, dbname, dbuserlogin, dbuserpass, dblastupdatefile, wwwrelativepath, manifest, isenabled )
		Values ( NEWID(), @modulecode, @name, @descr, @ver, @appver, GetDate(), @creatorid, @dbname, @dbuserlogin, @dbuserpass, @dblastupdatefile, @wwwrelativepath, @manifest, 1 )
		
		Select 1
		
	end
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_Update' ))
	Drop procedure dbo.WO_InstalledModules_Update
GO

Create procedure dbo.WO_InstalledModules_Update
	@modulecode nvarchar(200),
	@name nvarchar(200) = NULL,
	@descr nvarchar(1000) = NULL,
	@ver nvarchar(50) = NULL,
	@appver nvarchar(50) = NULL,
	@creatorid uniqueidentifier = NULL,
	@dbname nvarchar(200) = NULL,
	@dbuserlogin nvarchar(200) = NULL,
	@dbuserpass nvarchar(256) = NULL,
	@dblastupdatefile nvarchar(300) = NULL,
	@wwwrelativepath nvarchar(300) = NULL,
	@manifest ntext = NULL,
	@isenabled bit = NULL
as
begin
	
	if exists ( select code from dbo.WO_InstalledModules where code = @modulecode ) begin
		
		Update dbo.WO_InstalledModules
		Set name = IsNull ( @name, name ),
			descr = IsNull ( @descr, descr ),
			ver = IsNull ( @ver, ver ),
			appver = IsNull ( @appver, appver ),
			dbname = IsNull ( @dbname, dbname ),
			dbuserlogin = IsNull ( @dbuserlogin, dbuserlogin ),
			dbuserpass = IsNull ( @dbuserpass, dbuserpass ),
			dblastupdatefile = IsNull ( @dblastupdatefile, dblastupdatefile ),
			wwwrelativepath = IsNull ( @wwwrelativepath, wwwrelativepath ),
			manifest = IsNull ( @manifest, manifest ),
			isenabled = IsNull ( @isenabled, isenabled )			
		Where code = @modulecode
		
		Select 1
		
	end else begin 
	
		Select 0
		
	end
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_Remove' ))
	Drop procedure dbo.WO_InstalledModules_Remove
GO

Create procedure dbo.WO_InstalledModules_Remove
	@modulecode nvarchar(200)
as
begin

	if exists ( select code from dbo.WO_InstalledModules where code = @modulecode ) begin
	
        -----------------------------------------------------------
		-- Модуль
		Delete 
		From dbo.WO_InstalledModules
		Where code = @modulecode

		-- 25.06.2015 Dynamic methods
		Delete
		From dbo.WO_InstalledModules_DynamicMethods
		Where modulecode = @modulecode

        -----------------------------------------------------------
        -- Ролевые привилегии
        Delete 
        From dbo.A_UserRoles_Rights
        Where Id in ( Select CustomId From dbo.WO_InstalledModules_CustomCodeHash Where modulecode = @modulecode )


		-----------------------------------------------------------
		-- Объекты из правовой политики (автоматом все)
		Declare tcursor Cursor For
			Select objectcode, objectcodefull
			From dbo.WO_InstalledModules_ObjectTypes
			Where modulecode = @modulecode	

		Declare @objectcode nvarchar(200), @objectcodefull nvarchar(200)

		Open tcursor
		Fetch Next From tcursor Into @objectcode, @objectcodefull

		While ( @@fetch_status = 0 ) begin			
			exec A_Policy_Modules_ObjectTypes_Remove @objectcodefull
			
			Fetch Next From tcursor Into @objectcode, @objectcodefull
		end

        Close tcursor
        Deallocate tcursor
		
        -----------------------------------------------------------
		-- Привязки типов объектов к модулю
		Delete 
		From dbo.WO_InstalledModules_ObjectTypes
		Where modulecode = @modulecode


        -----------------------------------------------------------
        -- Кастомные связки строковых кодов с идентификаторами
        Delete
        From dbo.WO_InstalledModules_CustomCodeHash
        Where modulecode = @modulecode
        
		
		Select 1
	
	end else begin
		
		Select 0
		
	end	

end
GO

--------------------------------------------------------------

if exists ( Select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_RemoveData' ))
	Drop procedure dbo.WO_InstalledModules_RemoveData
GO

Create procedure [dbo].[WO_InstalledModules_RemoveData]
as 
begin

	-- Truncate module data
	Truncate Table dbo.WO_InstalledModules
	Truncate Table dbo.WO_InstalledModules_DynamicMethods
	Truncate Table dbo.WO_InstalledModules_ObjectTypes
	Truncate Table dbo.WO_InstalledModules_CustomCodeHash

	-- Remove roles, rights and policies of modules
	Delete FROM A_UserRoles_Rights where code like 'wo.%' or code like 'wo_general'
	Delete FROM A_Policy_ObjectTypes where id >= 500
	Delete FROM A_Policy_Objects where type >= 500
	Delete FROM A_Policy_Privileges where objType >= 500
	Delete From A_Policy_PrivilegeDefaults where not idprivilege in (Select id from A_Policy_Privileges)	
	
	-- Drop databases of modules
	Declare @dbname nvarchar(200)
	Declare @sql nvarchar(4000)
	
	Declare tcursor Cursor For 
		Select name
		From master..sysdatabases 
		Where name like 'WO_Module_%'
	
	Open tcursor
	Fetch Next From tcursor Into @dbname

	While ( @@fetch_status = 0 ) Begin

		Set @sql = ' DROP DATABASE [' + REPLACE(@dbname, ']', ']]') + ']'
		Exec sp_executesql @stmt = @sql
		Print @sql

		Fetch Next From tcursor Into @dbname
	End

	Close tcursor
	Deallocate tcursor
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_CheckExists' ))
	Drop procedure dbo.WO_InstalledModules_CheckExists
GO

Create procedure dbo.WO_InstalledModules_CheckExists
	@modulecode nvarchar(200)
as
begin

	if exists ( Select code, name From dbo.WO_InstalledModules Where code like @modulecode )
		Select 1 as result, @modulecode as code
	else
		Select 0 as result, @modulecode as code
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_FilterDynamicMethodsByVersion' ))
	Drop procedure dbo.WO_InstalledModules_FilterDynamicMethodsByVersion
GO


Create procedure dbo.WO_InstalledModules_FilterDynamicMethodsByVersion
	@modulecode nvarchar(200),
	@moduleversion nvarchar(50)
as
begin

	Delete 
	From dbo.WO_InstalledModules_DynamicMethods
	Where (modulecode = @modulecode)
		and (moduleversion != @moduleversion)
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_SaveDynamicMethod' ))
	Drop procedure dbo.WO_InstalledModules_SaveDynamicMethod
GO

Create procedure dbo.WO_InstalledModules_SaveDynamicMethod
	@modulecode nvarchar(200),
	@moduleversion nvarchar(50) = '',
	@id uniqueidentifier,
	@name nvarchar(200),
	@description nvarchar(1000),
	@type int,
	@executor nvarchar(500),
	@inputparams ntext,
	@outputparams ntext,
	@imagedata ntext = NULL
as
begin

	Declare @dtnow datetime
	Set @dtnow = GetUTCDATE()
	
	if exists ( select code from dbo.WO_InstalledModules where code = @modulecode ) begin

		if not exists ( Select 1 From dbo.WO_InstalledModules_DynamicMethods where id = @id ) begin
			
			Insert into dbo.WO_InstalledModules_DynamicMethods 
			(
				id,
				modulecode,
				moduleversion,
				name,
				descr,
				[type],
				executor,
				inputparams,
				outputparams,
				lastupdatetime,
				imagedata
			)
			Values ( @id, @modulecode, @moduleversion, @name, @description, @type, @executor, @inputparams, @outputparams, @dtnow, @imagedata )

			Select 1 as res

			return
		
		end else if exists ( Select 1 From dbo.WO_InstalledModules_DynamicMethods where id = @id and modulecode = @modulecode) begin

			Update dbo.WO_InstalledModules_DynamicMethods
			Set
				moduleversion = @moduleversion,
				name = @name,
				descr = @description,
				type = @type,
				executor = @executor,
				inputparams = @inputparams,
				outputparams = @outputparams,
				lastupdatetime = @dtnow,
				imagedata = @imagedata
			Where id = @id
				and modulecode = @modulecode

			Select 1 as res

			return

		end
	end

	Select 0 as res
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_GetDynamicMethodsAll' ))
	Drop procedure dbo.WO_InstalledModules_GetDynamicMethodsAll
GO

Create procedure dbo.WO_InstalledModules_GetDynamicMethodsAll	
as
begin
	
	Select 
		id,
		modulecode,
		name,
		descr,
		[type],
		executor,
		inputparams,
		outputparams
	From dbo.WO_InstalledModules_DynamicMethods
	Order by modulecode, name

end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_GetDynamicMethod' ))
	Drop procedure dbo.WO_InstalledModules_GetDynamicMethod
GO

Create procedure dbo.WO_InstalledModules_GetDynamicMethod
	@id uniqueidentifier,
	@returnimage bit = 1
as
begin
	
	Select 
		id,
		modulecode,
		name,
		descr,
		[type],
		executor,
		inputparams,
		outputparams,
		case when (@returnimage = 1) then imagedata else '' end as imagedata
	From dbo.WO_InstalledModules_DynamicMethods
	Where id = @id

end
GO

--------------------------------------------------------------
/* Remove Module DB and module user*/
If object_id ('dbo.WO_Database_ModuleRemove') is not null
    Drop procedure [dbo].[WO_Database_ModuleRemove]
GO

Create procedure dbo.WO_Database_ModuleRemove
    @moduledbuser nvarchar(250), 
    @moduledbpass nvarchar(250), 
    @s_moduledbname nvarchar(250), 
    @moduledbname nvarchar(250), 
    @oktelldb nvarchar(250), 
    @oktellccdb nvarchar(250), 
    @oktellsettingsdb nvarchar(250),
    @moduleid nvarchar(200),
	@removerights bit = 1
as
begin

    Declare @Statement nvarchar(4000)
    Declare @pre_Statement nvarchar(4000)
    
    Set @pre_Statement = '
		If exists (Select * From sysusers Where ([name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''') AND (issqluser = 1))
			Exec sp_dropuser [' + REPLACE(@moduledbuser, ']', ']]') + ']
    '

	Set @Statement = N''

	if ( @removerights = 1 )
		Set @Statement = N'
			/* Remove module role privileges */
			Exec WO_UserRoles_RemoveModuleRights
				@modulecode = ''' + REPLACE(@moduleid, '''', '''''') + '''
			'
    
    Set @Statement = @Statement + N'
		
		/* Remove user */
		Use [' + REPLACE(@oktelldb, ']', ']]') + ']
		' + @pre_Statement + '
		
		Use [' + REPLACE(@oktellccdb, ']', ']]') + ']
		' + @pre_Statement + '
		
		Use [' + REPLACE(@oktellsettingsdb, ']', ']]') + ']
		' + @pre_Statement + '
    
    
		/* Remove module DB */
		Use [master]
		
		If exists (Select 1 From sysdatabases Where [name] = ''' + REPLACE(@s_moduledbname, '''', '''''') + ''') begin
			
			Alter Database [' + REPLACE(@moduledbname, ']', ']]') + '] 
			Set single_user 
			With rollback immediate
			
			If exists (Select * From sysusers  where [name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''' AND issqluser = 1) 
                Exec sp_dropuser [' + REPLACE(@moduledbuser, ']', ']]') + ']
			
			Drop Database [' + REPLACE(@moduledbname, ']', ']]') + ']
		end

		
		/* Remove login */
		Use [master]
		If exists (Select * From syslogins Where [name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''' ) 
			Exec sp_droplogin [' + REPLACE(@moduledbuser, ']', ']]') + ']'
			
        
    Exec sp_executesql @Statement 
    
end
GO

--------------------------------------------------------------
/* Create DB and access for user */
IF OBJECT_ID ('dbo.WO_Database_ModuleCreate') IS NOT NULL
   DROP PROCEDURE dbo.WO_Database_ModuleCreate
GO
        
CREATE procedure dbo.WO_Database_ModuleCreate
    @moduledbuser nvarchar(250), 
    @moduledbpass nvarchar(250), 
    @s_moduledbname nvarchar(250), 
    @moduledbname nvarchar(250), 
    @oktelldb nvarchar(250), 
    @oktellccdb nvarchar(250), 
    @oktellsettingsdb nvarchar(250),
    @moduleid nvarchar(200),
    @moduledbfilename nvarchar(200) = NULL
as
begin

    Declare @Statement nvarchar(4000),
            @pre_Statement nvarchar(4000)
    
    DECLARE @db_path varchar (4000)
    
    DECLARE @collate_lanvaria  varchar (500)
    
   SET @collate_lanvaria = cast(DATABASEPROPERTYEX(@oktelldb, 'Collation') as VARCHAR(500))

    IF (SELECT cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  ) > 8
    BEGIN
        SELECT @db_path = physical_name FROM sys.master_files WHERE database_id = DB_ID(N'master') AND type_desc = 'ROWS'
    END
    ELSE
    BEGIN
        SELECT @db_path = rtrim(ltrim([filename])) FROM [master]..sysfiles WHERE [name] = 'master' 
    END
    
    SET @db_path = REVERSE(RIGHT(REVERSE(@db_path),(LEN(@db_path)-CHARINDEX('\', REVERSE(@db_path),1))+1))
    
    /* DB & login creation */
    Set @Statement = N'
		/* DB master */
		USE [master]
		
		If not exists (Select 1 From sysdatabases Where [name] = ''' + REPLACE(@s_moduledbname, '''', '''''') + ''')
			Create Database [' + REPLACE(@moduledbname, ']', ']]') + ']' +
				CASE WHEN @moduledbfilename IS NULL OR len(@moduledbfilename) = 0
					 THEN ''
					 ELSE '
						on ( Name = N''' + REPLACE(@moduledbfilename, '''', '''''') + ''', Filename = ''' + REPLACE(@db_path + @moduledbfilename, '''', '''''') + '.mdf'') 
						log on  ( Name = N''' + REPLACE(@moduledbfilename, '''', '''''') + '_log'', Filename = ''' + REPLACE(@db_path + @moduledbfilename, '''', '''''') + '.ldf'',SIZE = 10MB)'
				END + N'
                COLLATE ' + @collate_lanvaria + '
						
		If not exists (Select * From syslogins Where [name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''')
			Exec sp_addlogin 
				@loginame=''' + REPLACE(@moduledbuser, '''', '''''') + ''',
				@passwd=''' + REPLACE(@moduledbpass, '''', '''''') + ''',
				@defdb=''' + REPLACE(@s_moduledbname, '''', '''''') + '''
	'
	
    Exec sp_executesql @Statement
    

	Set @Statement = N'
	Alter Database [' + REPLACE(@moduledbname, ']', ']]') + '] SET AUTO_CLOSE OFF'

	Exec sp_executesql @Statement
    

    /* DBs access */
    Set @pre_Statement = N'
			If not exists (Select 1 From sysusers Where name = ''db_select_and_executor'') begin
				Exec sp_addrole ''db_select_and_executor''
			end
	    
	        Exec sp_addrolemember ''db_datareader'', ''db_select_and_executor'' 
			' + 
     CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN N' GRANT EXEC TO db_select_and_executor '
     ELSE N'
			SET @sql1 = ''''
		    
			Declare curs Cursor For
				Select [name] 
				From sysobjects 
				Where xtype in (''P'', ''FN'')

			Open curs

			Fetch Next From curs Into @sql1
		    
			While (@@FETCH_STATUS = 0) begin
			
				Set @sql1 = ''GRANT EXEC ON ''  + @sql1 +  '' TO db_select_and_executor ''
				Exec sp_executesql @sql1
				Fetch Next From curs Into @sql1
				
			end
	    
			Close curs
			Deallocate curs
		'
	END + N'
			If not exists (Select * From sysusers Where ([name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''') and (issqluser = 1))
				Exec sp_adduser 
					@loginame=''' + REPLACE(@moduledbuser, '''', '''''') + ''', 
					@name_in_db=''' + REPLACE(@moduledbuser, '''', '''''') + ''' , 
					@grpname = ''db_select_and_executor'' 
	'
    
    Set @Statement = N'
		/* User to access DBs */
		Use [' + REPLACE(@moduledbname, ']', ']]') + ']
		
		If not exists (Select * From sysusers Where ([name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''') and (issqluser = 1))
			Exec sp_adduser 
				@loginame=''' + REPLACE(@moduledbuser, '''', '''''') + ''', 
				@name_in_db=''' + REPLACE(@moduledbuser, '''', '''''') + ''' , 
				@grpname = ''db_owner''  
    
		Declare @sql1 nvarchar(4000)
    
		USE [' + REPLACE(@oktelldb, ']', ']]') + ']
		' + @pre_Statement + '
		
		USE [' + REPLACE(@oktellccdb, ']', ']]') + ']
		' + @pre_Statement + '
		
		USE [' + REPLACE(@oktellsettingsdb, ']', ']]') + ']
		' + @pre_Statement

    Exec sp_executesql @Statement
    
end
GO


--------------------------------------------------------------
if not ( object_id ( 'dbo.WO_Database_ModuleRefreshUsers' ) is NULL )
	Drop procedure dbo.WO_Database_ModuleRefreshUsers
GO

CREATE procedure dbo.WO_Database_ModuleRefreshUsers
as
begin

	/* Creates userlogin to db server as it was created and saved */
	
	Declare @moduleid nvarchar(200), @moduledbname nvarchar(200), @moduledbuser nvarchar(500), @moduledbpass nvarchar(500)
	Declare @s_moduledbname nvarchar(500)
	Declare @oktelldb nvarchar(200), @oktellccdb nvarchar(200), @oktellsettingsdb nvarchar(200)
	Select @oktelldb = 'Lanvaria', @oktellccdb = 'lanvaria_cc_temp', @oktellsettingsdb = 'lanvaria_settings'
	
	Declare CUR Cursor For
		Select code, dbname, dbname, dbuserlogin, dbuserpass
		FROM WO_InstalledModules
		Where not dbname is null and dbname != ''
	
	Open CUR
	Fetch Next From CUR Into @moduleid, @moduledbname, @s_moduledbname, @moduledbuser, @moduledbpass
	
	While (@@fetch_Status = 0) begin
	
		Print @moduledbname
		
		
		Declare @Statement nvarchar(4000),
				@pre_Statement nvarchar(4000)
	    
		Declare @db_path varchar (4000)
	    
		Declare @collate_lanvaria  varchar (500)
	    
	   SET @collate_lanvaria = cast(DATABASEPROPERTYEX(@oktelldb, 'Collation') as VARCHAR(500))

		IF (SELECT cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  ) > 8
		BEGIN
			SELECT @db_path = physical_name FROM sys.master_files WHERE database_id = DB_ID(N'master') AND type_desc = 'ROWS'
		END ELSE BEGIN
			SELECT @db_path = rtrim(ltrim([filename])) FROM [master]..sysfiles WHERE [name] = 'master' 
		END
	    
		SET @db_path = REVERSE(RIGHT(REVERSE(@db_path),(LEN(@db_path)-CHARINDEX('\', REVERSE(@db_path),1))+1))
	    
		/* DB & login creation */
		Set @Statement = N'
			/* DB master */
			USE [master]
			
			/* Here was db creation */
			
				
			If not exists (Select * From syslogins Where [name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''')
				Exec sp_addlogin 
					@loginame=''' + REPLACE(@moduledbuser, '''', '''''') + ''',
					@passwd=''' + REPLACE(@moduledbpass, '''', '''''') + ''',
					@defdb=''' + REPLACE(@s_moduledbname, '''', '''''') + '''
		'
		
		Exec sp_executesql @Statement
	    
	    
		/* DBs access */
		Set @pre_Statement = N'
				If not exists (Select 1 From sysusers Where name = ''db_select_and_executor'') begin
					Exec sp_addrole ''db_select_and_executor''
				end
		    
				Exec sp_addrolemember ''db_datareader'', ''db_select_and_executor'' 
				' + 
		 CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN N' GRANT EXEC TO db_select_and_executor '
		 ELSE N'
				SET @sql1 = ''''
			    
				Declare curs Cursor For
					Select [name] 
					From sysobjects 
					Where xtype in (''P'', ''FN'')

				Open curs

				Fetch Next From curs Into @sql1
			    
				While (@@FETCH_STATUS = 0) begin
				
					Set @sql1 = ''GRANT EXEC ON ''  + @sql1 +  '' TO db_select_and_executor ''
					Exec sp_executesql @sql1
					Fetch Next From curs Into @sql1
					
				end
		    
				Close curs
				Deallocate curs
			'
		END + N'
				If not exists (Select * From sysusers Where ([name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''') and (issqluser = 1))
					Exec sp_adduser 
						@loginame=''' + REPLACE(@moduledbuser, '''', '''''') + ''', 
						@name_in_db=''' + REPLACE(@moduledbuser, '''', '''''') + ''' , 
						@grpname = ''db_select_and_executor'' 
		'
	    
		Set @Statement = N'
			/* User to access DBs */
			Use [' + REPLACE(@moduledbname, ']', ']]') + ']
			
			If not exists (Select * From sysusers Where ([name] = ''' + REPLACE(@moduledbuser, '''', '''''') + ''') and (issqluser = 1))
				Exec sp_adduser 
					@loginame=''' + REPLACE(@moduledbuser, '''', '''''') + ''', 
					@name_in_db=''' + REPLACE(@moduledbuser, '''', '''''') + ''' , 
					@grpname = ''db_owner''  
	    
			Declare @sql1 nvarchar(4000)
	    
			USE [' + REPLACE(@oktelldb, ']', ']]') + ']
			' + @pre_Statement + '
			
			USE [' + REPLACE(@oktellccdb, ']', ']]') + ']
			' + @pre_Statement + '
			
			USE [' + REPLACE(@oktellsettingsdb, ']', ']]') + ']
			' + @pre_Statement

		Exec sp_executesql @Statement
		
		
		Fetch Next From CUR Into @moduleid, @moduledbname, @s_moduledbname, @moduledbuser, @moduledbpass
		
	end
	
	Close CUR
	Deallocate CUR
  
end
GO



--------------------------------------------------------------
if exists ( Select * From sysobjects where id = object_id ( 'dbo.WO_Settings_GetProxy' ))
	Drop procedure dbo.WO_Settings_GetProxy
GO

Create procedure dbo.WO_Settings_GetProxy
as 
begin
	Declare @useproxy int, @proto int, @addr nvarchar(500), @port int, @useauth int, @login nvarchar(200), @pass nvarchar(200)

	Select @useproxy = valueint From A_Settings where name = 'us~~~~b_UseProxy'
	Select @proto = valueint From A_Settings where name = 'us~~~~e_ProxyProtocol'
	Select @addr = valuestr From A_Settings where name = 'us~~~~s_ProxyServerAddress'
	Select @port = valueint From A_Settings where name = 'us~~~~i_ProxyServerPort'
	Select @useauth = valueint From A_Settings where name = 'us~~~~b_ProxyAuth'
	Select @login = valuestr From A_Settings where name = 'us~~~~s_ProxyLogin'
	Select @pass = valuestr From A_Settings where name = 'us~~~~s_ProxyPassword'

	Select 
		@useproxy as useproxy,
		@proto as proto,
		@addr as addr,
		@port as port,
		@useauth as useauth,
		@login as login,
		@pass as pass
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_ObjectTypes_Add' ))
	Drop procedure dbo.WO_InstalledModules_ObjectTypes_Add
GO

if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_ObjectTypes_AddUpdate' ))
	Drop procedure dbo.WO_InstalledModules_ObjectTypes_AddUpdate
GO

Create procedure dbo.WO_InstalledModules_ObjectTypes_AddUpdate
	@modulecode nvarchar(200),
	@objectcode nvarchar(200),
    @objectcodefull nvarchar(200),
    @useproject bit = 0
as
begin
    
    if exists ( Select *
			    From dbo.WO_InstalledModules_ObjectTypes
			    Where (modulecode = @modulecode)
				    and (objectcode = @objectcode))
    begin

        Declare @id int
        
        Select @id = id
        From A_Policy_ObjectTypes
        Where (name like @objectcodefull)
	        and (id >= 500)
            and (isBasicType = 0)

        if ( not @id is NULL ) begin
            Select @id as id, 1 as alreadyexists
            return
        end

    end


	-- Привязка типов объектов к модулям
	Insert into dbo.WO_InstalledModules_ObjectTypes ( modulecode, objectcode, objectcodefull )
	Values ( @modulecode, @objectcode, @objectcodefull )

	-- Фиксация числового типа объекта в правовой политике Lanvaria
	exec A_Policy_Modules_ObjectTypes_Create @objectcodefull, @useproject
	
    -- Надо вернуть сгенерированный ид для типа объекта
    Declare @idnew int
	
    Select @idnew = id
	From dbo.A_Policy_ObjectTypes
	Where (name like @objectcodefull)
		and (isBasicType = 0)

    Select @idnew as id, 0 as alreadyexists

    -- Привязка к проектам должна или не должна быть
    

end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_GetPolicyObjectType' ))
	Drop procedure dbo.WO_InstalledModules_GetPolicyObjectType
GO

Create procedure dbo.WO_InstalledModules_GetPolicyObjectType
	@modulecode nvarchar(200),
	@objectcode nvarchar(200),
	@objecttype int output
as
begin

	Declare @objectcodefull nvarchar(200)

	Select @objectcodefull = objectcodefull
	From WO_InstalledModules_ObjectTypes
	Where (modulecode=@modulecode)
		and (objectcode=@objectcode)
		
	if ( @objectcodefull is NULL )
		Set @objectcodefull = @objectcode
		
	Select @objecttype = id
	From A_Policy_ObjectTypes
	Where name = @objectcodefull	
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_GetCustomIdByCode' ))
	Drop procedure dbo.WO_InstalledModules_GetCustomIdByCode
GO

Create procedure dbo.WO_InstalledModules_GetCustomIdByCode
    @modulecode nvarchar(200),
    @customcode nvarchar(400)
as
begin

    Select customid, type
    From dbo.WO_InstalledModules_CustomCodeHash
    Where (modulecode = @modulecode)
        and (customcode = @customcode)

end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_InstalledModules_GetCustomIdByCode_Param' ))
	Drop procedure dbo.WO_InstalledModules_GetCustomIdByCode_Param
GO

Create procedure dbo.WO_InstalledModules_GetCustomIdByCode_Param
    @modulecode nvarchar(200),
    @customcode nvarchar(400),
    @customid uniqueidentifier OUTPUT,
    @type int OUTPUT
as
begin

    Select @customid = customid, @type = type
    From dbo.WO_InstalledModules_CustomCodeHash
    Where (modulecode = @modulecode)
        and (customcode = @customcode)

end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_Policy_ObjectPrivileges_Save' ))
	Drop procedure dbo.WO_Policy_ObjectPrivileges_Save
GO

Create procedure dbo.WO_Policy_ObjectPrivileges_Save
    @idPrivilege uniqueidentifier,
    @objType int,
    @knot nvarchar(50),
    @name nvarchar(1000),
    @basiccode nvarchar(200),
    @fullcode nvarchar(400),
    @levelNesting int,
    @isBasicType bit,
    @isPolicyModify bit,
    @modulecode nvarchar(200)
as
begin

    exec dbo.A_Policy_ObjectPrivileges_Save
        @id = @idPrivilege,
        @objType = @objType,
        @knot = @knot,
        @name = @name,
        @code = @fullcode,
        @levelNesting = @levelNesting,
        @isBasicType = @isBasicType,
        @isPolicyModify = @isPolicyModify

    if ( not exists ( select * from dbo.WO_InstalledModules_CustomCodeHash where modulecode=@modulecode and customcode=@fullcode ))
        Insert into dbo.WO_InstalledModules_CustomCodeHash ( modulecode, basiccode, customcode, customid, type )
        Values ( @modulecode, @basiccode, @fullcode, @idPrivilege, 2 )
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_UserRoles_AddRight' ))
	Drop procedure dbo.WO_UserRoles_AddRight
GO

Create procedure dbo.WO_UserRoles_AddRight
    @idright uniqueidentifier,
    @knot nvarchar(50),
    @name nvarchar(1000),
    @basiccode nvarchar(200),
    @fullcode nvarchar(400),
    @modulecode nvarchar(200)
as
begin

    Declare @xid uniqueidentifier
    Declare @xtype int
    exec dbo.WO_InstalledModules_GetCustomIdByCode_Param 
        @modulecode = @modulecode, 
        @customcode = @fullcode, 
        @customid = @xid OUTPUT, 
        @type = @xtype OUTPUT

    if ( @xid is NULL ) begin

        Set @xid = @idright

        if (( @xid is null ) or ( @xid = '00000000-0000-0000-0000-000000000000' ))
            Set @xid = NEWID()

        exec dbo.A_UserRoles_AddRight
            @id = @xid,
            @knot = @knot,
            @name = @name,
            @code = @fullcode

        if ( not exists ( select * from dbo.WO_InstalledModules_CustomCodeHash where modulecode=@modulecode and customcode=@fullcode ))
            Insert into dbo.WO_InstalledModules_CustomCodeHash ( modulecode, basiccode, customcode, customid, type )
            Values ( @modulecode, @basiccode, @fullcode, @xid, 1 )
    end
	
end
GO

-------------------------------------------------------
if ( not object_id ( 'dbo.WO_UserRoles_EnableRightToRole' ) is null )
	Drop procedure [dbo].WO_UserRoles_EnableRightToRole
GO

Create procedure [dbo].[WO_UserRoles_EnableRightToRole]
    @modulecode nvarchar(200),
    @moduleknot nvarchar(50),
    @userid uniqueidentifier,
    @idrole uniqueidentifier,    
    @idright uniqueidentifier
as
begin

	if exists (Select 1 From A_UserRoles_Rights Where Id = @idright)
		if exists (Select 1 From A_UserRoles_Roles Where Id = @idrole)
			
			-- Basic, Dominate, Other
			exec dbo.A_UserRoles_AddRightForRole
				@idrole = @idrole,
				@idright = @idright,
				@value = 1
        
end
GO

-------------------------------------------------------
if exists ( Select * from sysobjects where id= object_id ( 'dbo.WO_UserRoles_EnableModuleRights' ))
	Drop procedure dbo.WO_UserRoles_EnableModuleRights
GO

Create procedure dbo.WO_UserRoles_EnableModuleRights
    @modulecode nvarchar(200),
    @moduleknot nvarchar(50),
    @userid uniqueidentifier
as
begin

    DECLARE rcur cursor LOCAL FAST_FORWARD For 
	    Select Id
        From dbo.A_UserRoles_Rights
        Where code like 'wo.' + @modulecode + '.r%'
	
    OPEN rcur
	
    Declare @rid uniqueidentifier	
    Fetch Next From rcur into @rid	

    While ( @@FETCH_STATUS = 0 ) begin
	
	    exec dbo.A_UserRoles_AddRightForRole
            @idrole = '13bc6e7b-f469-4c52-85fd-3a2ff287f799', /*basic admin*/
            @idright = @rid,
            @value = 1

        exec dbo.A_UserRoles_AddRightForRole
		    @idrole=@userid, /*dominate*/
		    @idright=@rid,
		    @value=1

	    Fetch Next From rcur into @rid	
    end

    CLOSE rcur
    DEALLOCATE rcur

end
GO

-------------------------------------------------------
if exists ( Select * from sysobjects where id= object_id ( 'dbo.WO_UserRoles_GetEmptyKnotLevel' ))
	Drop procedure dbo.WO_UserRoles_GetEmptyKnotLevel
GO

Create procedure dbo.WO_UserRoles_GetEmptyKnotLevel
as
begin

	Declare @woknot nvarchar(50), @maxmodule int, @curmodule int

	Select @woknot = knot
	From A_UserRoles_Rights 
	Where code like 'wo_general'

	if ( @woknot is null ) begin

		Select null
		
	end else begin

		Select @maxmodule = Max (Cast ( Replace ( knot, @woknot + '.', '' ) as int ))
		From A_UserRoles_Rights 
		Where (knot like @woknot + '.%') 
			and (not knot like @woknot + '.%.%')

		if (( @maxmodule is NULL ) or ( @maxmodule < 1000 ))
			set @curmodule = 1000
		else 
			set @curmodule = @maxmodule + 1
			
		Select @woknot + '.' + cast ( @curmodule as nvarchar(20)) as knot		
		
	end
	
end
GO

-------------------------------------------------------
if exists ( Select * from sysobjects where id= object_id ( 'dbo.WO_UserRoles_GetModuleKnotLevel' ))
	Drop procedure dbo.WO_UserRoles_GetModuleKnotLevel
GO

Create procedure dbo.WO_UserRoles_GetModuleKnotLevel
    @modulecode nvarchar(200)
as
begin

	Declare @woknot nvarchar(50), @moduleknot nvarchar(50)

	Select @woknot = knot
	From A_UserRoles_Rights 
	Where Code like 'wo_general'

	if ( @woknot is null ) begin

		Select null
		
	end else begin

		Select @moduleknot = knot
		From A_UserRoles_Rights 
		Where (knot like @woknot + '.%') 
			and (not knot like @woknot + '.%.%')
			and (Code = 'wo.' + @modulecode + '.r')
			
		Select @moduleknot as knot
		
	end
	
end
GO

-------------------------------------------------------
if exists ( Select * from sysobjects where id= object_id ( 'dbo.WO_UserRoles_GetModuleSubRights' ))
	Drop procedure dbo.WO_UserRoles_GetModuleSubRights
GO

Create procedure dbo.WO_UserRoles_GetModuleSubRights
    @modulecode nvarchar(200)
as
begin
	
    Select Id, Knot, Code 
    From A_UserRoles_Rights
    Where code like 'wo.' + @modulecode + '.r.%'

end
GO

-------------------------------------------------------
if exists ( Select * from sysobjects where id= object_id ( 'dbo.WO_UserRoles_ClearModuleSubRights' ))
	Drop procedure dbo.WO_UserRoles_ClearModuleSubRights
GO

Create procedure dbo.WO_UserRoles_ClearModuleSubRights
    @modulecode nvarchar(200)
as
begin
	
    Delete
    From A_UserRoles_Rights
    Where code like 'wo.' + @modulecode + '.r.%'

    Delete
	From WO_InstalledModules_CustomCodeHash
	Where customcode like 'wo.' + @modulecode + '.r.%'

    Select 1 as result

end
GO

---------------------------------------------------
if exists ( Select * from sysobjects where id= object_id ( 'dbo.WO_UserRoles_RemoveModuleRights' ))
	Drop procedure dbo.WO_UserRoles_RemoveModuleRights
GO

Create procedure dbo.WO_UserRoles_RemoveModuleRights
    @modulecode nvarchar(200)
as
begin

	Declare @woknot nvarchar(50), @moduleknot nvarchar(50)

	Select @woknot = knot
	From A_UserRoles_Rights 
	Where code like 'wo_general'

	Select @moduleknot = knot
	From A_UserRoles_Rights 
	Where (knot like @woknot + '.%') 
		and (not knot like @woknot + '.%.%') 
		and (code like 'wo.' + @modulecode + '.r')

	Delete 
	From A_UserRoles_Rights
	Where (code like 'wo.' + @modulecode + '.r.%')
        or (code like 'wo.' + @modulecode + '.r')
	
end
GO

--------------------------------------------------------------
if exists ( Select * from sysobjects where id= object_id ( 'dbo.WO_UserRoles_GetModuleRights' ))
	Drop procedure dbo.WO_UserRoles_GetModuleRights
GO

Create procedure dbo.WO_UserRoles_GetModuleRights
	@modulecode nvarchar(200)
as
begin

	Select Id, Knot, Name, Code 
	From A_UserRoles_Rights
	Where code like 'wo.' + @modulecode + '.r.%'
	
end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_Policy_GetSubjectList' ))
	Drop procedure dbo.WO_Policy_GetSubjectList
GO

Create procedure dbo.WO_Policy_GetSubjectList
    @modulecode nvarchar(200),
    @objecttype int = -1,
    @objecttypecode nvarchar(200)
as 
begin
    
    Declare @type int    
    if ( @objecttype >= 0 )
        Set @type = @objecttype
    else
        exec dbo.WO_InstalledModules_GetPolicyObjectType
            @modulecode = @modulecode,
	        @objectcode = @objecttypecode,
	        @objecttype = @type OUTPUT

    exec dbo.A_Policy_SubjectGroups_GetList
        @objecttype=@type

end
GO

--------------------------------------------------------------
if exists ( select * from sysobjects where id = object_id ( 'dbo.WO_Policy_ObjectPrivileges_GetAll' ))
	Drop procedure dbo.WO_Policy_ObjectPrivileges_GetAll
GO

Create procedure dbo.WO_Policy_ObjectPrivileges_GetAll
    @modulecode nvarchar(200),
    @objecttype int = -1,
    @objecttypecode nvarchar(200)
as 
begin
    
    Declare @type int    
    if ( @objecttype >= 0 )
        Set @type = @objecttype
    else
        exec dbo.WO_InstalledModules_GetPolicyObjectType
            @modulecode = @modulecode,
	        @objectcode = @objecttypecode,
	        @objecttype = @type OUTPUT

    exec dbo.A_Policy_ObjectPrivileges_GetAll
        @objecttype=@type

end
GO

----------------------------------------------------------------
if exists ( select * FROM sysobjects where id = object_id ('dbo.WO_Policy_ObjectPrivileges_DefaultSave' ))
	Drop procedure dbo.WO_Policy_ObjectPrivileges_DefaultSave
GO

Create procedure dbo.WO_Policy_ObjectPrivileges_DefaultSave
	@modulecode nvarchar(200),
	@objtype int,
	@subjtype int,
	@subjid uniqueidentifier = NULL,
	@subjeid uniqueidentifier = NULL,
	@privilegecode nvarchar(200) = NULL
as
begin

	if ( @privilegecode is NULL ) begin	
		-- Убрать субъекту все привилегии
		
		Insert into dbo.A_Policy_PrivilegeDefaults ( idPrivilege, idSubject, subjType, subjExtraId, value )
			Select p.id, 
				IsNull(@subjid, st.groupId), @subjtype, @subjeid, 
				0
			From dbo.A_Policy_Privileges p
				Inner join dbo.A_Policy_SubjectTypes st
                    on ((st.equalMode = 1) 
							and (st.id = @subjtype))
					or ((st.equalMode = 2) 
						and (st.id = @subjtype) 
						and (st.groupId = @subjId) and (not st.groupid is null))
					or ((st.equalMode = 4) 
						and (st.id = @subjtype) 
						and (st.groupId = @subjEId) and (not st.groupid is null))
					--or ((st.equalMode = 3) 
					--	and (st.id = @subjtype) 
					--	and (st.groupId = @subjId) and (not st.groupid is null)
					--	and (st.groupId = @subjEid) and (not st.groupid is null))
			Where objType = @objtype				
		
	end else begin
		-- Поставить субъекту привилегию, а также в соответствии с levelNesting остальные привилегии	

		-- Ид привилегии находим по коду
		Declare @rightid uniqueidentifier, @xtype int
		exec dbo.WO_InstalledModules_GetCustomIdByCode_Param 
			@modulecode = @modulecode, 
			@customcode = @privilegecode, 
			@customid = @rightid OUTPUT, 
			@type = @xtype OUTPUT
			
		if ( not @rightid is NULL ) begin	        
		
			-- Уровень вложенности привилегии смотрим
			Declare @levelnesting int
			Select @levelnesting = levelNesting
			From dbo.A_Policy_Privileges p
			Where id = @rightid
					
			--exec dbo.[A_Policy_ObjectPrivileges_DefaultSave]
			--	@idPrivilege uniqueidentifier,
			--	@idSubject uniqueidentifier,	
			--	@subjType int,
			--	@subjExtraId uniqueidentifier = NULL,
			--	@value int = 1
			
			-- Саму привилегию указанную
			Insert into dbo.A_Policy_PrivilegeDefaults ( idPrivilege, idSubject, subjType, subjExtraId, value )
				Select p.id, 
					IsNull(@subjid, st.groupId), @subjtype, @subjeid, 
					1
				From dbo.A_Policy_Privileges p
					Inner join dbo.A_Policy_SubjectTypes st
                        on ((st.equalMode = 1) 
							and (st.id = @subjtype))
						or ((st.equalMode = 2) 
							and (st.id = @subjtype) 
							and (st.groupId = @subjId) and (not st.groupid is null))						
						or ((st.equalMode = 4) 
							and (st.id = @subjtype) 
							and (st.groupId = @subjEId) and (not st.groupid is null))
						--or ((st.equalMode = 3) 
						--	and (st.id = @subjtype) 
						--	and (st.groupId = @subjId) and (not st.groupid is null)
						--	and (st.groupId = @subjEid) and (not st.groupid is null))				
				Where (p.objType = @objtype)
					and (p.Id = @rightid)
			
			-- Те что ниже - в 1, те что выше - в 0. С тем же level не трогаем			
			Insert into dbo.A_Policy_PrivilegeDefaults ( idPrivilege, idSubject, subjType, subjExtraId, value )
				Select p.id, 
					IsNull(@subjid, st.groupId), @subjtype, @subjeid, 
					case 
						when ( p.levelNesting < @levelnesting ) then 1 
						when ( p.levelNesting > @levelnesting ) then 0
					end
				From dbo.A_Policy_Privileges p
					Inner join dbo.A_Policy_SubjectTypes st
                        on ((st.equalMode = 1) 
							and (st.id = @subjtype))
						or ((st.equalMode = 2) 
							and (st.id = @subjtype) 
							and (st.groupId = @subjId) and (not st.groupid is null))						
						or ((st.equalMode = 4) 
							and (st.id = @subjtype) 
							and (st.groupId = @subjEId) and (not st.groupid is null))
						--or ((st.equalMode = 3) 
						--	and (st.id = @subjtype) 
						--	and (st.groupId = @subjId) and (not st.groupid is null)
						--	and (st.groupId = @subjEid) and (not st.groupid is null))
				Where (p.objType = @objtype) 
					and (levelNesting != @levelnesting)
		end
	end
		
end	
GO

------------------------------------------------------

/* Текущий язык сервера */
Declare @curlang nvarchar(10)
Select @curlang = valuestr
From A_Settings 
Where name like 'CurrentLang'

Select @curlang = case 
        when (( @curlang is NULL ) or ( @curlang = 'rus' ) or ( @curlang = 'ru' )) 
            then 
                'ru' 
        else 
                'en'
    end

/* Базовые ролевые привилегии */
Declare @lang table 
( 
	id uniqueidentifier, 
	code nvarchar(200) collate database_default, 
	subknot nvarchar(10) collate database_default, 
	lang nvarchar(10) collate database_default, 
	name nvarchar(500) collate database_default
)
Insert into @lang ( id, code, subknot, lang, name ) Values ( 'FFBFEF2B-0D4D-4283-9573-769C152E5D18', 'wo_general', '', 'ru', 'Web-client' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( 'FFBFEF2B-0D4D-4283-9573-769C152E5D18', 'wo_general', '', 'en', 'Web-client' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '5CDB1299-8D30-46B8-983D-9BD9F6289ADD', 'wo_general.installModule', '1', 'ru', 'Установка приложений' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '5CDB1299-8D30-46B8-983D-9BD9F6289ADD', 'wo_general.installModule', '1', 'en', 'Install App' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( 'A8D316EF-C174-4525-90BD-64F79D7B1846', 'wo_general.updateModule', '2', 'ru', 'Обновление приложений' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( 'A8D316EF-C174-4525-90BD-64F79D7B1846', 'wo_general.updateModule', '2', 'en', 'Update App' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '82A4570B-590F-4D24-9863-8FB6BC7ED5F8', 'wo_general.removeModule', '3', 'ru', 'Удаление приложений' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '82A4570B-590F-4D24-9863-8FB6BC7ED5F8', 'wo_general.removeModule', '3', 'en', 'Remove App' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '7E948BED-CC30-44BA-A54D-0FF891022FDB', 'wo_general.installFromFile', '4', 'ru', 'Установка/обновление приложений из файла' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '7E948BED-CC30-44BA-A54D-0FF891022FDB', 'wo_general.installFromFile', '4', 'en', 'Install/update App from file' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '21AB014E-1250-4857-9E2C-FB9870E4DB97', 'wo_general.updateApplication', '5', 'ru', 'Обновление веб-клиента' )
Insert into @lang ( id, code, subknot, lang, name ) Values ( '21AB014E-1250-4857-9E2C-FB9870E4DB97', 'wo_general.updateApplication', '5', 'en', 'Update web-client' )


/* Уровень в дереве для плагина */
Declare @maxknot int, @woknotint int, @woknot nvarchar(50)

Select @woknot = knot
From A_UserRoles_Rights 
Where code like 'wo_general'

if ( @woknot is NULL ) begin

    Select @maxknot = Max ( cast ( knot as int ))
    From A_userroles_rights 
    Where not knot like '%.%'

    if ( @maxknot < 500 )
	    set @woknotint = 500
    else
	    set @woknotint = @maxknot + 1;

    Set @woknot = cast ( @woknotint as nvarchar(50))
    
    Insert into A_UserRoles_Rights ( Id, Knot, Name, Code )
        Select id, @woknot, name, code
        From @lang
        Where (lang = @curlang) and (code = 'wo_general')    

end else begin

    Delete 
	From A_UserRoles_Rights
    Where (knot like @woknot + '.%.%') and (code not like 'wo_general%')
		and code not in ( Select customcode 
						  From WO_InstalledModules_CustomCodeHash cch
							Inner join WO_InstalledModules im on im.code = cch.modulecode
						  Where cch.customcode like 'wo.%.r%')

end

/* Все дополнительные привилегии в общий список */
Delete 
From A_UserRoles_Rights
Where id in (Select id from @lang where code != 'wo_general')

Insert into A_UserRoles_Rights ( Id, Knot, Name, Code )
    Select id, @woknot + '.' + cast ( subknot as nvarchar(10)), name, code
    From @lang l
    Where (lang = @curlang) and (code != 'wo_general')    
        and not exists ( Select id From A_UserRoles_Rights Where id = l.id )

/* Все новые плагинские привилегии в роль администратора */
DECLARE rcur cursor LOCAL FAST_FORWARD For 
	Select Distinct id 
	From @lang	
	
OPEN rcur
	
Declare @id uniqueidentifier	
Fetch Next From rcur into @id	

While ( @@FETCH_STATUS = 0 ) begin
	
	exec dbo.A_UserRoles_AddRightForRole
		@idrole='13bc6e7b-f469-4c52-85fd-3a2ff287f799',
		@idright=@id,
		@value=1

	Fetch Next From rcur into @id	
end

CLOSE rcur
DEALLOCATE rcur
    
GO

-------------------------------------------------------------------------------------------------------------------------------
-------------------------------------------------------------------------------------------------------------------------------
------------- DB Change Configurations for correct work Procedures on Upd, Ins, Del wihout this user-privileges ---------------
-------------------------------------------------------------------------------------------------------------------------------
-------------------------------------------------------------------------------------------------------------------------------

if exists ( Select * from sysobjects where id = object_id ( 'dbo.WO_GrantExecuteForSQL2000' ))
	Drop procedure dbo.WO_GrantExecuteForSQL2000
GO

Create procedure WO_GrantExecuteForSQL2000
as
Begin
    If cast(replace(left(cast(serverproperty('productversion') as Varchar),2),'.','') as int)  <= 8  
        and exists(select 1 from sysusers where [name] = 'db_select_and_executor' and issqlrole = 1)
        and exists(
            select  o.name 
                from sysobjects o 
                where o.xtype = 'P' and o.name NOT LIKE 'dt_%' 
                    and o.name not in ( 
                        select o.name 
                            from sysobjects o
                                Join syspermissions p on o.id = p.id and o.xtype = 'P' and p.actadd = 32
                                Join sysusers u on p.grantee = u.uid and u.name = 'db_select_and_executor' )
            Union 
            select o.name 
                from sysobjects o 
                where (o.xtype = 'FN' OR xtype = 'IF') 
                    and o.name not in ( 
                        select o.name  from sysobjects o
                            Join syspermissions p on o.id = p.id and (o.xtype = 'FN' OR xtype = 'IF')  and p.actadd = 32
                            Join sysusers u on p.grantee = u.uid and u.name = 'db_select_and_executor'))
     Begin
    			Declare @sql1 nvarchar(4000)
                Declare curs Cursor For
    		    select  o.name 
                        from sysobjects o 
                        where o.xtype = 'P' and o.name NOT LIKE 'dt_%' 
                            and o.name not in ( 
                                select o.name 
                                    from sysobjects o
                                        Join syspermissions p on o.id = p.id and o.xtype = 'P' and p.actadd = 32
                                        Join sysusers u on p.grantee = u.uid and u.name = 'db_select_and_executor' )
                    Union 
                    select o.name 
                        from sysobjects o 
                        where (o.xtype = 'FN' OR xtype = 'IF') 
                            and o.name not in ( 
                                select o.name  from sysobjects o
                                    Join syspermissions p on o.id = p.id and (o.xtype = 'FN' OR xtype = 'IF')  and p.actadd = 32
                                    Join sysusers u on p.grantee = u.uid and u.name = 'db_select_and_executor')
                    Order by 1
                    
    			Open curs

    			Fetch Next From curs Into @sql1
    		    
    			While (@@FETCH_STATUS = 0) begin
    			
    				Set @sql1 = 'GRANT EXEC ON '  + @sql1 +  ' TO db_select_and_executor '
    				Exec sp_executesql @sql1
    				Fetch Next From curs Into @sql1
    				
    			end
    	    
    			Close curs
    			Deallocate curs
     End
End
GO

if exists ( select * FROM sysobjects where id = object_id ('dbo.WO_Database_SetTRUSTWORTHY' ))
	Drop procedure dbo.WO_Database_SetTRUSTWORTHY
GO

Create procedure dbo.WO_Database_SetTRUSTWORTHY
	@dbname nvarchar(500)
as
begin

    IF ((SELECT cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  ) > 8) begin
		
		Declare @sql nvarchar(4000)
		Set @sql = N'
	    if exists (Select * FROM Master..sysdatabases where name = ''' + REPLACE(@dbname, '''', '''''') + ''')
		    ALTER DATABASE [' + REPLACE(@dbname, ']', ']]') + '] SET TRUSTWORTHY ON;
        '
        
        EXEC sp_executesql @sql

    end

end
GO

exec dbo.WO_Database_SetTRUSTWORTHY 'lanvaria'
exec dbo.WO_Database_SetTRUSTWORTHY 'lanvaria_cc_temp'
exec dbo.WO_Database_SetTRUSTWORTHY 'lanvaria_settings'
GO

-------------------------------------------------------------------------------------------------------------------------------
-------------------------------------------------------------------------------------------------------------------------------
--------- User Data Storage for old servers ---------------------------------------------------------------------------------
-------------------------------------------------------------------------------------------------------------------------------

if not exists ( Select * FROM sysobjects where id = object_ID ( 'dbo.A_UserDataStorage' ))	
	Create table A_UserDataStorage 
	(
		IdUser uniqueidentifier not null, 
		KeyString nvarchar(200) not null, 
		ValText ntext,
		IsAutoJson bit,
		CONSTRAINT [PK_A_UserDataStorage] PRIMARY KEY CLUSTERED 
		(
			[IdUser] ASC,
			[KeyString] ASC
		)	
	)
GO


if exists ( Select * FROM sysobjects where id = object_id ( 'dbo.A_UserDataStorage_Set' ))
	Drop procedure dbo.A_UserDataStorage_Set
GO

Create procedure dbo.A_UserDataStorage_Set
	@iduser uniqueidentifier,
	@keystring nvarchar(200),
	@valtext ntext,
	@isautojson bit
as
begin
	
	if ( @valtext is NULL ) begin
		
		Delete 
		From dbo.A_UserDataStorage
		Where (iduser = @iduser)
			and (keystring = @keystring)
			
	end else begin
		
		Update dbo.A_UserDataStorage
		Set valtext = @valtext,
			isautojson = @isautojson
		Where (iduser = @iduser)
			and (keystring = @keystring)
			
		if ( @@rowcount = 0 ) begin
			Insert into dbo.A_UserDataStorage (iduser, keystring, valtext, isautojson)
			Values (@iduser, @keystring, @valtext, @isautojson)		
		end
		
	end

	Select 1 as success
		
end
GO


if exists ( Select * FROM sysobjects where id = object_id ( 'dbo.A_UserDataStorage_Get' ))
	Drop procedure dbo.A_UserDataStorage_Get
GO

Create procedure dbo.A_UserDataStorage_Get
	@iduser uniqueidentifier,
	@keystring nvarchar(200)	
as
begin

	Select DataLength(ValText) as ValLength, ValText, IsAutoJson
	From dbo.A_UserDataStorage
	Where (iduser = @iduser)
		and (keystring = @keystring)
		
end
GO

-------------------------------------------------------------------------------------------------------------------------------
-------------------------------------------------------------------------------------------------------------------------------
--------- API Procedures WITH EXECUTE AS SELF ---------------------------------------------------------------------------------
-------------------------------------------------------------------------------------------------------------------------------
-- WO_Policy_Objects_Save
-- WO_Policy_CheckPrivilege
-- WO_Policy_GetObjectsByCode
-- WO_UserRoles_CheckModulePrivilege
-------------------------------------------------------------------------------------------------------------------------------
-------------------------------------------------------------------------------------------------------------------------------
IF OBJECT_ID ('WO_Policy_Objects_Save') IS NOT NULL
    DROP PROCEDURE [dbo].[WO_Policy_Objects_Save];
GO

DECLARE @SQL_text1 nVARCHAR(4000);
                
SET @SQL_text1 = '
CREATE PROCEDURE dbo.WO_Policy_Objects_Save
    @modulecode nvarchar(200),
    @objecttype int = -1,
    @objecttypecode nvarchar(200),
    @idObject uniqueidentifier,	
	@name nvarchar(1000),
	@idParentProject uniqueidentifier = NULL,
	@actionUserId uniqueidentifier = NULL 
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
as 
begin
    
    Declare @type int    
    if ( @objecttype >= 0 )
        Set @type = @objecttype
    else
        exec dbo.WO_InstalledModules_GetPolicyObjectType
            @modulecode = @modulecode,
	        @objectcode = @objecttypecode,
	        @objecttype = @type OUTPUT

    exec dbo.A_Policy_Objects_Save
        @idObject=@idObject,
        @type=@type,
        @name=@name,
        @idParentProject=@idParentProject,
        @actionUserId=@actionUserId

end
'

EXEC sp_executesql @SQL_text1
GO


-------------------------------------------------------------------------------------------------------------------------------
IF OBJECT_ID ('WO_Policy_Objects_Remove') IS NOT NULL
    DROP PROCEDURE [dbo].[WO_Policy_Objects_Remove];
GO

DECLARE @SQL_text1 nVARCHAR(4000);
                
SET @SQL_text1 = '
CREATE PROCEDURE dbo.WO_Policy_Objects_Remove
    @idObject uniqueidentifier
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
as
begin

    EXEC dbo.A_Policy_Objects_Remove
        @idObject=@idObject

end
'

EXEC sp_executesql @SQL_text1
GO


------------------------------------------
IF OBJECT_ID ('WO_Policy_CheckPrivilege') IS NOT NULL
    DROP PROCEDURE [dbo].[WO_Policy_CheckPrivilege];
GO

DECLARE @SQL_text2 nVARCHAR(4000)

SET @SQL_text2 = '
CREATE PROCEDURE WO_Policy_CheckPrivilege
    @modulecode    NVARCHAR(200),
    @idObject      UNIQUEIDENTIFIER,	
    @privilegecode NVARCHAR(200),
	@authorizeduserid UNIQUEIDENTIFIER,
    @isprevileged BIT OUTPUT
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
    DECLARE @privilegeid UNIQUEIDENTIFIER,
            @type INT,
            @rowcntd INT
    SET @rowcntd = 0
    
    EXEC dbo.WO_InstalledModules_GetCustomIdByCode_Param
        @modulecode = @modulecode,
        @customcode = @privilegecode,
        @customid   = @privilegeid OUTPUT,
        @type       = @type OUTPUT
        
    EXEC dbo.A_Policy_SubjectPrivileges_GetForUserByObject 
         @iduser = @authorizeduserid
		,@idobject = @idobject
		,@idprivilege = @privilegeid
		,@onlyreturncount = 1
		,@resultcount = @rowcntd OUTPUT
        
   SET @isprevileged = CASE WHEN @rowcntd = 0 THEN 0 ELSE 1 END
    
END
'
EXEC sp_executesql @SQL_text2
GO 


------------------------------------------
IF OBJECT_ID ('WO_Policy_GetObjectsByCode') IS NOT NULL
    DROP PROCEDURE [WO_Policy_GetObjectsByCode];
GO

DECLARE @SQL_text3 nVARCHAR(4000)

SET @SQL_text3 = '
CREATE PROCEDURE WO_Policy_GetObjectsByCode
    @modulecode       NVARCHAR(200) = NULL,
    @objecttypeid     INT = -1,
    @objecttypecode   NVARCHAR(200) = NULL,
    @privilegecode    NVARCHAR(200) = NULL,
    @privilegeid      UNIQUEIDENTIFIER = NULL,
	@authorizeduserid UNIQUEIDENTIFIER,
    @idproject        UNIQUEIDENTIFIER = NULL
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN

   DECLARE @objtype INT, 
                   @privid UNIQUEIDENTIFIER,
                   @type INT
                 
    IF (@objecttypeid >= 0)
        SET @objtype = @objecttypeid
    ELSE
        EXEC WO_InstalledModules_GetPolicyObjectType
            @modulecode = @modulecode,
	        @objectcode = @objecttypecode,
	        @objecttype = @objtype OUTPUT
    
    IF @privilegecode IS NOT NULL
        EXEC WO_InstalledModules_GetCustomIdByCode_Param
            @modulecode = @modulecode,
            @customcode = @privilegecode,
            @customid   = @privid OUTPUT,
            @type       = @type OUTPUT
    ELSE 
        SET @privid = @privilegeid
        
    EXEC [A_Policy_SubjectPrivileges_GetForUserByObjectType] @iduser = @authorizeduserid
        ,@objecttype = @objtype
        ,@idprivilege = @privid
        ,@idparentproject =	@idproject
END
'

EXEC sp_executesql @SQL_text3
GO 


------------------------------------------
IF OBJECT_ID ('WO_UserRoles_CheckModulePrivilege') IS NOT NULL
    DROP PROCEDURE [WO_UserRoles_CheckModulePrivilege];
GO

DECLARE @SQL_text4 nVARCHAR(4000)

SET @SQL_text4 = '
CREATE PROCEDURE [dbo].[WO_UserRoles_CheckModulePrivilege]
    @modulecode       NVARCHAR(200) = NULL,
    @privilegecode    NVARCHAR(200) = NULL,
	@authorizeduserid UNIQUEIDENTIFIER,
    @idprovided BIT OUTPUT
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN   
    
    DECLARE @privilegecode_in_module NVARCHAR(500)
    SET @privilegecode_in_module = COALESCE(''wo.'' + @modulecode + ''.r.'' + @privilegecode, @privilegecode)
    
    
    EXEC dbo.A_UserRoles_CheckPrivilege @privilegecode = @privilegecode_in_module
      ,@authorizeduserid = @authorizeduserid
      ,@isenabled = @idprovided OUTPUT
END
'

EXEC sp_executesql @SQL_text4
GO

------------------------------------------------------------------------------------------------------------------------
------------------------------------------------------------------------------------------------------------------------
---- API for custom modules --------------------------------------------------------------------------------------------
------------------------------------------------------------------------------------------------------------------------
------------------------------------------------------------------------------------------------------------------------
--------- API Procedures

--- 1
IF OBJECT_ID('[dbo].WO_M_UserNotifyLog_SetShownById') IS NOT NULL
    DROP PROCEDURE [dbo].WO_M_UserNotifyLog_SetShownById
GO

DECLARE @SQL_text1 nVARCHAR(4000);
                
SET @SQL_text1 = '
CREATE PROCEDURE [dbo].WO_M_UserNotifyLog_SetShownById @id uniqueidentifier, @wasshown bit = 1
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS 
BEGIN
    EXEC [dbo].[A_UserNotifyLog_SetShownById] @id = @id,	@wasshown = 1
END
'
EXEC sp_executesql @SQL_text1
GO

--- 2
IF OBJECT_ID('[dbo].WO_M_CallBackOrders_SetShownById') IS NOT NULL
    DROP PROCEDURE [dbo].WO_M_CallBackOrders_SetShownById
GO

DECLARE @SQL_text2 nVARCHAR(4000);
                
SET @SQL_text2 = '
CREATE PROCEDURE [dbo].WO_M_CallBackOrders_SetShownById @id uniqueidentifier, @wasshown bit = 1
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS 
BEGIN
    UPDATE [dbo].A_CallBackOrders
      SET Viewed = 1
    WHERE IdConn = @id
END
'
EXEC sp_executesql @SQL_text2
GO

--- 3
IF OBJECT_ID('[dbo].WO_M_UserNotifyLog_Delete') IS NOT NULL
    DROP PROCEDURE [dbo].WO_M_UserNotifyLog_Delete
GO

DECLARE @SQL_text3 nVARCHAR(4000);
                
SET @SQL_text3 = '
CREATE PROCEDURE [dbo].WO_M_UserNotifyLog_Delete @id uniqueidentifier
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS 
BEGIN
    EXEC [dbo].A_UserNotifyLog_Delete @id
END
'
EXEC sp_executesql @SQL_text3
GO

--- 4
IF OBJECT_ID('[dbo].WO_M_Stat_Comments_SetCommentById') IS NOT NULL
    DROP PROCEDURE [dbo].WO_M_Stat_Comments_SetCommentById
GO

DECLARE @SQL_text4 nVARCHAR(4000);
                
SET @SQL_text4 = '
CREATE PROCEDURE [dbo].WO_M_Stat_Comments_SetCommentById @id uniqueidentifier, @comment nVARCHAR(4000)
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS 
BEGIN
    EXEC [dbo].A_Stat_Comments_SetCommentById @id, @comment
END
'
EXEC sp_executesql @SQL_text4
GO

--- 5
IF OBJECT_ID('[dbo].WO_M_VoiceMail_SetListened') IS NOT NULL
    DROP PROCEDURE [dbo].WO_M_VoiceMail_SetListened
GO

DECLARE @SQL_text5 nVARCHAR(4000);
                
SET @SQL_text5 = '
CREATE PROCEDURE [dbo].WO_M_VoiceMail_SetListened @userid uniqueidentifier,@mailid uniqueidentifier,@dtnow DateTime = null
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS 
BEGIN
    EXEC [dbo].A_VoiceMail_SetListened @userid, @mailid, @dtnow 
END
'
EXEC sp_executesql @SQL_text5
GO

--- 6
IF OBJECT_ID('[dbo].WO_M_CallBackOrders_Save') IS NOT NULL
    DROP PROCEDURE [dbo].WO_M_CallBackOrders_Save
GO

DECLARE @SQL_text6 nVARCHAR(4000);
                
SET @SQL_text6 = '
CREATE PROCEDURE [dbo].WO_M_CallBackOrders_Save @id	uniqueidentifier,@userid uniqueidentifier,@comment nvarchar(1000),@done bit
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS 
BEGIN
    EXEC [dbo].A_CallBackOrders_Save
            @id,
            @userid,
            @comment,
            @done
END
'
EXEC sp_executesql @SQL_text6
GO

----------------------------------------------------------------------
-- 05.09.2014 --
----------------------------------------------------------------------

IF OBJECT_ID('dbo.WO_VoiceMail_Mark_Shown') IS NOT NULL
    DROP PROCEDURE dbo.WO_VoiceMail_Mark_Shown
GO

DECLARE @SQL_text1 nVARCHAR(4000);
                
SET @SQL_text1 = 'CREATE PROCEDURE [dbo].WO_VoiceMail_Mark_Shown
    @authorizeduserid 	uniqueidentifier' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
	
    UPDATE vm
        SET IsShown = 1
    FROM A_VoiceMail vm
      LEFT JOIN A_VoiceMailReceivers vmr ON vmr.MsgId = vm.id
	WHERE ((( vm.RecieverIsGroup = 0 ) AND ( vm.RecieverId = @authorizeduserid ))
	   OR (( vm.RecieverIsGroup = 1 ) AND ( vmr.UserId = @authorizeduserid )))
      AND vm.IsShown = 0
END
'
EXEC sp_executesql @SQL_text1
GO

IF OBJECT_ID('dbo.WO_CallBackOrders_Mark_Shown') IS NOT NULL
    DROP PROCEDURE dbo.WO_CallBackOrders_Mark_Shown
GO

DECLARE @SQL_text1 nVARCHAR(4000);
                
SET @SQL_text1 = 'CREATE PROCEDURE [dbo].WO_CallBackOrders_Mark_Shown
    @authorizeduserid 	uniqueidentifier' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    UPDATE cbo
        SET Done = 1
    FROM A_CallBackOrders cbo
     JOIN A_CallBackRecievers cbr ON cbo.Idconn = cbr.Idconn AND cbr.UserId = @authorizeduserid
    WHERE IsSpecifiedReciever = 1
      AND cbo.Done = 0
END
'
EXEC sp_executesql @SQL_text1
GO

IF OBJECT_ID('dbo.WO_UserNotifyLog_Mark_Shown') IS NOT NULL
    DROP PROCEDURE dbo.WO_UserNotifyLog_Mark_Shown
GO

DECLARE @SQL_text1 nVARCHAR(4000);
                
SET @SQL_text1 = 'CREATE PROCEDURE [dbo].WO_UserNotifyLog_Mark_Shown
    @authorizeduserid 	uniqueidentifier' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    UPDATE A_User_NotifyLog
       SET [WasShown] = 1
    WHERE IdUser = @authorizeduserid 
      AND [WasShown] = 0
END
'
EXEC sp_executesql @SQL_text1
GO

----------------------------------------------------------------------
-- 18.09.2014 --
----------------------------------------------------------------------

IF OBJECT_ID('dbo.WO_Tag_Save') IS NOT NULL
    DROP PROCEDURE dbo.WO_Tag_Save
GO

DECLARE @SQL_WO_Tag_Save nVARCHAR(4000);
                
SET @SQL_WO_Tag_Save = '
CREATE PROCEDURE dbo.WO_Tag_Save 
    @text         nVARCHAR(255),
    @color      VARCHAR(20),
    @authorizeduserid  UNIQUEIDENTIFIER
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    DECLARE @id UNIQUEIDENTIFIER, @getdate DATETIME
    SET @id = newid()
    SET @getdate = getdate()
    
    EXEC dbo.A_Tag_Save @id,@text,@color,@authorizeduserid, @getdate
    
    SELECT @id [id],@text [text],@color [color],@authorizeduserid [authorizeduserid], @getdate [creation_date]
END
'
EXEC sp_executesql @SQL_WO_Tag_Save
GO

IF OBJECT_ID('dbo.WO_Tag_Commutation_Save') IS NOT NULL
    DROP PROCEDURE dbo.WO_Tag_Commutation_Save
GO

DECLARE @SQL_WO_Tag_Commutation_Save nVARCHAR(4000);
                
SET @SQL_WO_Tag_Commutation_Save = '
CREATE PROCEDURE dbo.WO_Tag_Commutation_Save 
    @commutation_id UNIQUEIDENTIFIER,
    @tag_id UNIQUEIDENTIFIER
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    EXEC A_Tag_Commutation_Save @commutation_id,@tag_id
END
'
EXEC sp_executesql @SQL_WO_Tag_Commutation_Save
GO


IF OBJECT_ID('dbo.WO_Tag_Delete') IS NOT NULL
    DROP PROCEDURE dbo.WO_Tag_Delete
GO

DECLARE @SQL_WO_Tag_Delete nVARCHAR(4000);
                
SET @SQL_WO_Tag_Delete = '
CREATE PROCEDURE dbo.WO_Tag_Delete 
    @id  UNIQUEIDENTIFIER
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    EXEC A_Tag_Delete @id
    EXEC A_Tag_Commutation_AllDelete @id
END
'
EXEC sp_executesql @SQL_WO_Tag_Delete
GO


IF OBJECT_ID('dbo.WO_Tag_Commutation_Save') IS NOT NULL
    DROP PROCEDURE dbo.WO_Tag_Commutation_Save
GO

DECLARE @SQL_WO_Tag_Commutation_Save nVARCHAR(4000);
                
SET @SQL_WO_Tag_Commutation_Save = '
CREATE PROCEDURE dbo.WO_Tag_Commutation_Save 
    @authorizeduserid UNIQUEIDENTIFIER,
    @commutation_id UNIQUEIDENTIFIER,
    @tag_id UNIQUEIDENTIFIER
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    EXEC A_Tag_Commutation_Save @authorizeduserid,@commutation_id,@tag_id
END
'
EXEC sp_executesql @SQL_WO_Tag_Commutation_Save
GO

IF OBJECT_ID('dbo.WO_Tag_Commutation_Delete') IS NOT NULL
    DROP PROCEDURE dbo.WO_Tag_Commutation_Delete
GO

DECLARE @SQL_WO_Tag_Commutation_Delete nVARCHAR(4000);
                
SET @SQL_WO_Tag_Commutation_Delete = '
CREATE PROCEDURE dbo.WO_Tag_Commutation_Delete 
    @commutation_id UNIQUEIDENTIFIER,
    @tag_id UNIQUEIDENTIFIER
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    EXEC A_Tag_Commutation_Delete @commutation_id, @tag_id
END
'
EXEC sp_executesql @SQL_WO_Tag_Commutation_Delete
GO

IF OBJECT_ID('dbo.WO_Tag_Commutation_AllDelete') IS NOT NULL
    DROP PROCEDURE dbo.WO_Tag_Commutation_AllDelete
GO

DECLARE @SQL_WO_Tag_Commutation_AllDelete nVARCHAR(4000);
                
SET @SQL_WO_Tag_Commutation_AllDelete = '
CREATE PROCEDURE dbo.WO_Tag_Commutation_AllDelete 
    @tag_id UNIQUEIDENTIFIER
  ' +
CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
     THEN ' WITH EXECUTE AS SELF '
     ELSE ''
END
+'
AS
BEGIN
    EXEC A_Tag_Commutation_AllDelete @tag_id
END
'
EXEC sp_executesql @SQL_WO_Tag_Commutation_AllDelete
GO

-------------------------------------------------------
------ 05.02.2015
-------------------------------------------------------
---------------- Языковые настройки для модулей -----------------
If Object_id('dbo.WO_LangText_Multi') is null
Begin
    Create table dbo.WO_LangText_Multi (
    langkey nvarchar(400) collate database_default not null,
    langval nvarchar(1000) collate database_default not null,
    langcode nvarchar(3) collate database_default not null
    );
   
    INSERT INTO dbo.WO_LangText_Multi (langkey,langval,langcode)
        -- Это для моделей из manifest
        SELECT 'wo.dashboards.dashboard','Дашборды','ru' UNION
        SELECT 'wo.dashboards.dashboard','Dashboards','en' UNION
        -- привилегии на типы объектов objectPrivileges -> dashboard -> privileges 
        -- это для manifest моделей
        SELECT 'wo.dashboards.dashboard.view','Просмотр','ru' UNION
        SELECT 'wo.dashboards.dashboard.view','View','en' UNION
        SELECT 'wo.dashboards.dashboard.edit','Изменение','ru' UNION
        SELECT 'wo.dashboards.dashboard.edit','Edit','en' UNION
        -- Cli.Modules.Admin.Rights.Privileges.
        -- ролевые(субъектные) привилегии privileges
        SELECT 'wo.dashboards.dashboardCreate','Создание дашбордов','ru' UNION
        SELECT 'wo.dashboards.dashboardCreate','Dashboards creating','en' UNION
        SELECT 'wo.dashboards.widgetSql','Создание и изменение SQL-запроса виджета','ru' UNION
        SELECT 'wo.dashboards.widgetSql','Create and modify SQL-query widget','en' UNION
        SELECT 'wo.dashboards.widgetSql','Vytvaret a upravovat widgetu SQL-dotaz','cs' 
        
End
GO

IF OBJECT_ID('dbo.WO_LangText_Multi_Get') IS NOT NULL
	DROP FUNCTION dbo.WO_LangText_Multi_Get
GO

CREATE FUNCTION [dbo].[WO_LangText_Multi_Get] (
	@langkey Varchar(1000),
	@langcode Varchar(3))
RETURNS nVarchar(4000)
AS
BEGIN
	DECLARE @res nVarchar(4000)
	
	SET @res = (
        SELECT TOP 1 langval
        FROM (
		SELECT langval, 1 frow
			FROM dbo.A_LangText_Multi
			WHERE langkey = @langkey
				AND Langcode like @langcode
        UNION 
        SELECT langval, 2 frow
            FROM dbo.WO_LangText_Multi
            WHERE langkey = @langkey
                AND Langcode like @langcode
        ) as t
        Order by frow ASC
	)
	
	RETURN @res
END
GO


----------------END Языковые настройки для модулей -----------------


---------------- Ниже процедуры API для изменений инфы в модулях -----------------
IF OBJECT_ID('dbo.WO_Admin_UserGroup_User_Save') IS NOT NULL
	DROP PROCEDURE dbo.WO_Admin_UserGroup_User_Save
GO

DECLARE @SQL_text_WO_Admin_UserGroup_User_Save nVARCHAR(4000);
				
SET @SQL_text_WO_Admin_UserGroup_User_Save = '
CREATE PROCEDURE dbo.WO_Admin_UserGroup_User_Save
	@user_id uniqueidentifier,
	@name		nvarchar ( 200 ),
	@login		nvarchar ( 50 ),
	@password	nvarchar ( 50 ) = NULL,	
	@isoperator	bit,
	@parentgroupid uniqueidentifier,
	@authorizeduserid uniqueidentifier = NULL
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	DECLARE @info	nvarchar ( 1000 ),
		@password2	nvarchar ( 50 ),	
		@type		int
    
    IF @password IS NULL OR @password = ''''
        SELECT @info = Info, @password2 = [Password], @type = [Type]
            FROM A_Users
            Where Id = @user_id
    
    SET @password2 = COALESCE(@password2,@password)
    
	SET @type = COALESCE(@type,1)
	SET @info = COALESCE(@info,'''')
    
--- create or update user info
	EXEC [A_Admin_UserGroup_User_Save]
		@id = @user_id,
		@name = @name,
		@info = @info,
		@parentgroupid	= @parentgroupid,
		@login	= @login,
		@password = @password2,	
		@type = @type,
		@isoperator	= @isoperator,
		@authorizeduserid = @authorizeduserid
        
--- create or update user dominant role        
    EXEC dbo.A_UserRoles_SaveRole 
        @id = @user_id,
        @name  = @name,
        @baserole = NULL,
        @domination = 1,
        @isbasic = 0,
        @xmlrights = NULL,
        @authorizeduserid  = @authorizeduserid
END
'

EXEC sp_executesql @SQL_text_WO_Admin_UserGroup_User_Save
GO

-----------------
IF OBJECT_ID('dbo.WO_UserRoles_SetRoleForUser') IS NOT NULL
	DROP PROCEDURE dbo.WO_UserRoles_SetRoleForUser
GO

DECLARE @SQL_text_WO_UserRoles_SetRoleForUser nVARCHAR(4000);
				
SET @SQL_text_WO_UserRoles_SetRoleForUser = '
CREATE PROCEDURE dbo.WO_UserRoles_SetRoleForUser
	@iduser uniqueidentifier,
	@authorizeduserid uniqueidentifier,
	@data nText,
	@cols_name nvarchar(4000)
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	BEGIN TRAN user_set;
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid
	
	IF OBJECT_ID(''tempdb..#WO_UserRoles_SetRoleForUser'') IS NOT NULL
		DROP TABLE #WO_UserRoles_SetRoleForUser
		
	CREATE TABLE #WO_UserRoles_SetRoleForUser (roleid uniqueidentifier, is_set bit)

	INSERT INTO #WO_UserRoles_SetRoleForUser
	EXEC A_Z_XML_rows @data, @cols_name
	   
	DELETE FROM dbo.A_UserRoles_RolesOfUsers 
		WHERE IdUser = @iduser 
		  AND IdRole IN (select roleid FROM #WO_UserRoles_SetRoleForUser WHERE is_set = 0)

	INSERT INTO dbo.A_UserRoles_RolesOfUsers (IdUser,IdRole) 
	SELECT @iduser, roleid
		FROM #WO_UserRoles_SetRoleForUser t
		WHERE is_set = 1
		  AND NOT EXISTS(SELECT 1 
							FROM dbo.A_UserRoles_RolesOfUsers s 
							WHERE s.IdUser = @iduser AND s.IdRole = t.roleid)
	COMMIT TRAN user_set;
END
'

EXEC sp_executesql @SQL_text_WO_UserRoles_SetRoleForUser
GO


IF OBJECT_ID('dbo.WO_Policy_SubjectGroup_Delete') IS NOT NULL
	DROP PROCEDURE dbo.WO_Policy_SubjectGroup_Delete
GO

DECLARE @SQL_text_WO_Policy_SubjectGroup_Delete nVARCHAR(4000);
				
SET @SQL_text_WO_Policy_SubjectGroup_Delete = '
CREATE PROCEDURE dbo.WO_Policy_SubjectGroup_Delete
	@authorizeduserid uniqueidentifier,
	@data nTEXT, 
	@cols_name nvarchar(4000)
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
		EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid;
	
	IF OBJECT_ID(''tempdb..#WO_Policy_SubjectGroup_Delete'') IS NOT NULL
		DROP TABLE #WO_Policy_SubjectGroup_Delete;
		
	CREATE TABLE #WO_Policy_SubjectGroup_Delete (obj_id uniqueidentifier, subjExtraId  varchar(40), subjectId uniqueidentifier, subjType int );

	INSERT INTO #WO_Policy_SubjectGroup_Delete
		EXEC A_Z_XML_rows @data, @cols_name
	
	DELETE A_Policy_SubjectPrivileges 
		FROM A_Policy_SubjectPrivileges t1
		 JOIN #WO_Policy_SubjectGroup_Delete t2 ON t1.idSubject = t2.subjectId 
					AND t1.idObject = t2.obj_id
					AND COALESCE(t1.subjExtraId,cast(''00000000-0000-0000-0000-000000000000'' as uniqueidentifier)) = cast(COALESCE(nullif(t2.subjExtraId,'''') ,''00000000-0000-0000-0000-000000000000'') as uniqueidentifier)
					AND t1.subjType = t2.subjType
	
	EXEC A_Policy_SubjectGroupCache_Update 

END
'

EXEC sp_executesql @SQL_text_WO_Policy_SubjectGroup_Delete
GO

IF OBJECT_ID('dbo.WO_Admin_UserGroup_Group_Save') IS NOT NULL
	DROP PROCEDURE dbo.WO_Admin_UserGroup_Group_Save
GO

DECLARE @SQL_text_WO_Admin_UserGroup_Group_Save nVARCHAR(4000);
				
SET @SQL_text_WO_Admin_UserGroup_Group_Save = '
CREATE procedure [dbo].[WO_Admin_UserGroup_Group_Save]
	@id		uniqueidentifier,
	@name		nvarchar ( 200 ),
	@info		nvarchar ( 1000 ),
	@parentgroupid	uniqueidentifier,
	@authorizeduserid 	uniqueidentifier = NULL
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid

	EXEC [dbo].[A_Admin_UserGroup_Group_Save]
	@id,
	@name,
	@info,
	@parentgroupid	
		
END
'

EXEC sp_executesql @SQL_text_WO_Admin_UserGroup_Group_Save
GO

IF OBJECT_ID('dbo.WO_Admin_UserGroup_User_Delete') IS NOT NULL
	DROP PROCEDURE dbo.WO_Admin_UserGroup_User_Delete
GO

DECLARE @SQL_text_WO_Admin_UserGroup_User_Delete nVARCHAR(4000);
				
SET @SQL_text_WO_Admin_UserGroup_User_Delete = '
CREATE PROCEDURE dbo.WO_Admin_UserGroup_User_Delete
	@authorizeduserid uniqueidentifier,
	@user_id uniqueidentifier
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid

	EXEC  [dbo].[A_Admin_UserGroup_User_Delete] @id = @user_id
END
'

EXEC sp_executesql @SQL_text_WO_Admin_UserGroup_User_Delete
GO

IF OBJECT_ID('dbo.WO_Admin_UserGroup_User_SetFired') IS NOT NULL
	DROP PROCEDURE dbo.WO_Admin_UserGroup_User_SetFired
GO

DECLARE @SQL_text_WO_Admin_UserGroup_User_SetFired nVARCHAR(4000);
				
SET @SQL_text_WO_Admin_UserGroup_User_SetFired = '
CREATE PROCEDURE dbo.WO_Admin_UserGroup_User_SetFired
	@authorizeduserid uniqueidentifier,
	@user_id uniqueidentifier,
	@isFired bit = 0
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid

	UPDATE A_Users
		SET IsDeleted = @isFired
	WHERE ID = @user_id
		AND IsDeleted != @isFired
END
'

EXEC sp_executesql @SQL_text_WO_Admin_UserGroup_User_SetFired
GO

IF OBJECT_ID('dbo.WO_UserControls_Set') IS NOT NULL
	DROP PROCEDURE dbo.WO_UserControls_Set
GO

DECLARE @SQL_text_WO_UserControls_Set nVARCHAR(4000);
				
SET @SQL_text_WO_UserControls_Set = '
CREATE PROCEDURE dbo.WO_UserControls_Set
	@authorizeduserid uniqueidentifier,
	@data nText,
	@cols_name nVARCHAR(4000)
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid

	IF OBJECT_ID(''tempdb..#WO_UserControls_Set'') IS NOT NULL
		DROP TABLE #WO_UserControls_Set
		
	CREATE TABLE #WO_UserControls_Set (UserA uniqueidentifier, UserB uniqueidentifier, val BIT)

	INSERT INTO #WO_UserControls_Set
		EXEC A_Z_XML_rows @data, @cols_name
			   
	DELETE A_UserControls 
		FROM A_UserControls t1
		 JOIN #WO_UserControls_Set t2 ON t1.UserA = t2.UserA
			AND t1.UserB = t2.UserB
			AND t2.val = 0
	
	INSERT INTO A_UserControls (UserA,UserB)
		SELECT t2.UserA, t2.UserB
			FROM #WO_UserControls_Set t2 
			WHERE t2.val = 1
			  AND NOT EXISTS (SELECT 1 FROM A_UserControls sub WHERE sub.UserA = t2.UserA AND sub.UserB= t2.UserB)

	EXEC A_Policy_SubjectGroupCache_Update 

END
'

EXEC sp_executesql @SQL_text_WO_UserControls_Set
GO

IF OBJECT_ID('dbo.WO_UserRoles_RightsOfRoles_Set') IS NOT NULL
	DROP PROCEDURE dbo.WO_UserRoles_RightsOfRoles_Set
GO

DECLARE @SQL_text_WO_UserRoles_RightsOfRoles_Set nVARCHAR(4000);
				
SET @SQL_text_WO_UserRoles_RightsOfRoles_Set = '
CREATE PROCEDURE dbo.WO_UseRroles_RightsOfRoles_Set
	@authorizeduserid uniqueidentifier,
	@data nText,
	@cols_name nVARCHAR(4000)
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid

	IF OBJECT_ID(''tempdb..#WO_UserRoles_RightsOfRoles_Set'') IS NOT NULL
		DROP TABLE #WO_UserRoles_RightsOfRoles_Set
		
	CREATE TABLE #WO_UserRoles_RightsOfRoles_Set (IdRole uniqueidentifier, Code varchar(120),[Value] varchar(10))

	INSERT INTO #WO_UserRoles_RightsOfRoles_Set
		EXEC A_Z_XML_rows @data, @cols_name
			   
	DELETE A_UserRoles_RightsOfRoles 
		FROM A_UserRoles_RightsOfRoles t1
		 JOIN #WO_UserRoles_RightsOfRoles_Set t2 ON t1.IdRole = t2.IdRole
		 JOIN A_UserRoles_Rights t3 ON t3.Code = t2.Code
			AND t1.IdRight = t3.id
			AND t2.[Value] like ''null''
	
	UPDATE urr
		SET [Value] = cast(t2.[Value] as int)
		FROM A_UserRoles_RightsOfRoles urr 
		  JOIN #WO_UserRoles_RightsOfRoles_Set t2 ON urr.IdRole = t2.IdRole 
		  JOIN A_UserRoles_Rights t3 ON t3.Code = t2.Code
			AND urr.IdRight = t3.id
			AND t2.[Value] not like ''null''
			AND cast(t2.[Value] as int) <> urr.[Value]
	
	IF NOT EXISTS(SELECT * 
					FROM A_UserRoles_Roles r
					  JOIN #WO_UserRoles_RightsOfRoles_Set t2 ON r.id = t2.IdRole
					  AND t2.[Value] not like ''null'')
	   BEGIN
		INSERT INTO A_UserRoles_Roles (Id,name,BaseRole,Domination)
			SELECT DISTINCT t2.IdRole, u.name, null, 1
				FROM #WO_UserRoles_RightsOfRoles_Set t2
					JOIN a_users u ON u.id = t2.IdRole
				WHERE NOT EXISTS(SELECT * 
									FROM A_UserRoles_Roles r
									  JOIN #WO_UserRoles_RightsOfRoles_Set t2 ON r.id = t2.IdRole
								)
				 AND t2.[Value] not like ''null''
	   END
	
	INSERT INTO A_UserRoles_RightsOfRoles (IdRole,IdRight,[Value])
		SELECT t2.IdRole, t3.id, cast(t2.[Value] as int)
			FROM #WO_UserRoles_RightsOfRoles_Set t2 
				JOIN A_UserRoles_Rights t3 ON t3.code = t2.Code
			WHERE t2.[Value] not like ''null''
			  AND NOT EXISTS (SELECT 1 FROM A_UserRoles_RightsOfRoles sub WHERE sub.IdRole = t2.IdRole AND sub.IdRight= t3.id)
	EXEC A_Policy_SubjectGroupCache_Update

END
'

EXEC sp_executesql @SQL_text_WO_UserRoles_RightsOfRoles_Set
GO

--------------------------------------------------------------

--------------------------------------------------------------
-- 2015-02-09 Alex
--------------------------------------------------------------
IF OBJECT_ID('dbo.WO_UserRoles_UsersByRoleId_Del') IS NOT NULL
	DROP PROCEDURE dbo.WO_UserRoles_UsersByRoleId_Del
GO

DECLARE @SQL_text_WO_UserRoles_UsersByRoleId_Del nVARCHAR(4000);
				
SET @SQL_text_WO_UserRoles_UsersByRoleId_Del = '
CREATE PROCEDURE dbo.WO_UserRoles_UsersByRoleId_Del
	@authorizeduserid uniqueidentifier,
	@data nText,
	@cols_name nVARCHAR(4000)
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid

	IF OBJECT_ID(''tempdb..#WO_UserRoles_UsersByRoleId_Del'') IS NOT NULL
		DROP TABLE #WO_UserRoles_UsersByRoleId_Del

	CREATE TABLE #WO_UserRoles_UsersByRoleId_Del (IdRole uniqueidentifier, IdUser uniqueidentifier)
    
    INSERT INTO #WO_UserRoles_UsersByRoleId_Del
		EXEC A_Z_XML_rows @data, @cols_name
        
	DELETE A_UserRoles_RolesOfUsers 
		FROM A_UserRoles_RolesOfUsers t1
		 JOIN #WO_UserRoles_UsersByRoleId_Del t2 ON t1.IdRole = t2.IdRole AND t1.IdUser = t2.IdUser

	EXEC A_Policy_SubjectGroupCache_Update

END
'

EXEC sp_executesql @SQL_text_WO_UserRoles_UsersByRoleId_Del
GO


IF OBJECT_ID('dbo.WO_Policy_SubjectGroup_ByRoleId_Del') IS NOT NULL
	DROP PROCEDURE dbo.WO_Policy_SubjectGroup_ByRoleId_Del
GO

DECLARE @SQL_text_WO_Policy_SubjectGroup_ByRoleId_Del nVARCHAR(4000);
				
SET @SQL_text_WO_Policy_SubjectGroup_ByRoleId_Del = '
CREATE PROCEDURE dbo.WO_Policy_SubjectGroup_ByRoleId_Del
	@authorizeduserid uniqueidentifier,
	@data nText,
	@cols_name nVARCHAR(4000)
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid

	IF OBJECT_ID(''tempdb..#WO_Policy_SubjectGroup_ByRoleId_Del'') IS NOT NULL
		DROP TABLE #WO_Policy_SubjectGroup_ByRoleId_Del

	CREATE TABLE #WO_Policy_SubjectGroup_ByRoleId_Del (idSubject uniqueidentifier, idObject uniqueidentifier)
    
    INSERT INTO #WO_Policy_SubjectGroup_ByRoleId_Del
		EXEC A_Z_XML_rows @data, @cols_name
        
	DELETE A_Policy_SubjectPrivileges 
		FROM A_Policy_SubjectPrivileges t1
		 JOIN #WO_Policy_SubjectGroup_ByRoleId_Del t2 ON t1.idSubject = t2.idSubject AND t1.idObject = t2.idObject

	EXEC A_Policy_SubjectGroupCache_Update

END
'

EXEC sp_executesql @SQL_text_WO_Policy_SubjectGroup_ByRoleId_Del
GO


IF OBJECT_ID('dbo.WO_UserRoles_SaveRole') IS NOT NULL
	DROP PROCEDURE dbo.WO_UserRoles_SaveRole
GO

DECLARE @SQL_text_WO_UserRoles_SaveRole nVARCHAR(4000);
				
SET @SQL_text_WO_UserRoles_SaveRole = '
CREATE PROCEDURE dbo.WO_UserRoles_SaveRole
	@authorizeduserid uniqueidentifier,
	@id uniqueidentifier,
    @name nvarchar(200),
    @baserole uniqueidentifier
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
	EXEC dbo.A_UserRoles_SaveRole 
        @id = @id,
        @name  = @name,
        @baserole = @baserole,
        @domination = 0,
        @isbasic = 0,
        @xmlrights = NULL,
        @authorizeduserid  = @authorizeduserid
    
END
'

EXEC sp_executesql @SQL_text_WO_UserRoles_SaveRole
GO


IF OBJECT_ID('dbo.WO_UserRoles_RemoveRole') IS NOT NULL
	DROP PROCEDURE dbo.WO_UserRoles_RemoveRole
GO
            
DECLARE @SQL_text_WO_UserRoles_RemoveRole nVARCHAR(4000);
				
SET @SQL_text_WO_UserRoles_RemoveRole = '
CREATE PROCEDURE dbo.WO_UserRoles_RemoveRole
	@authorizeduserid uniqueidentifier,
	@id uniqueidentifier
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
    IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid
    
	UPDATE A_UserRoles_Roles
        SET BaseRole = NULL
        WHERE BaseRole = @id
    
    EXEC dbo.A_UserRoles_RemoveRole @id = @id
        
END
'

EXEC sp_executesql @SQL_text_WO_UserRoles_RemoveRole
GO

IF OBJECT_ID('dbo.WO_UserRoles_CloneRole') IS NOT NULL
	DROP PROCEDURE dbo.WO_UserRoles_CloneRole
GO
            
DECLARE @SQL_text_WO_UserRoles_CloneRole nVARCHAR(4000);
				
SET @SQL_text_WO_UserRoles_CloneRole = '
CREATE PROCEDURE dbo.WO_UserRoles_CloneRole
	@authorizeduserid uniqueidentifier,
	@idrole uniqueidentifier,
    @clone_idrole uniqueidentifier
' +
	CASE WHEN cast(replace(left(cast(SERVERPROPERTY('productversion') as VARCHAR),2),'.','') as INT)  > 8 
		 THEN ' WITH EXECUTE AS SELF '
		 ELSE ''
	END
+ '
AS
BEGIN
    IF OBJECT_ID(''dbo.H_Authorizeduserid_SPID_Save'') IS NOT NULL
	   EXEC [dbo].H_Authorizeduserid_SPID_Save @authorizeduserid
    
	IF OBJECT_ID(''tempdb..#W_UserAllRolesRightsOnly_Get'') IS NOT NULL
           DROP TABLE #W_UserAllRolesRightsOnly_Get
        CREATE TABLE #W_UserAllRolesRightsOnly_Get (IdRole uniqueidentifier,Code varchar(150),Value BIT,levelNesting INT)

    INSERT INTO #W_UserAllRolesRightsOnly_Get
       EXEC A_UserRoles_Load_RightsOfRoles @onlyforroleid = @idrole

    INSERT INTO A_UserRoles_RightsOfRoles (IdRole, IdRight, [Value])
        SELECT @clone_idrole IdRole, 
            rr.id Code, 
            r.[Value]
        FROM #W_UserAllRolesRightsOnly_Get r
        JOIN A_UserRoles_Rights rr ON rr.code = r.Code
        
    
END
'

EXEC sp_executesql @SQL_text_WO_UserRoles_CloneRole
GO
--------------------------------------------------------------
";

            // The text is returned unchanged. Within it, module database files are placed beside
            // master's data file, and the folder is found by reversing the path and cutting it at
            // the first backslash. For example, 'C:\Data\master.mdf' has length 18, and its
            // reversed form has the backslash at position 11. That keeps the last 8 reversed
            // characters, which gives 'C:\Data\' once reversed back. The requested file name plus
            // '.mdf' or '.ldf' is then appended to that folder.
            return rs;
        }
    }
}
