/*
 * Finds the spans of T-SQL text to color, using one sorted table of keywords built from five word
 * lists. The constructor builds this table once. It merges the lists into the static KWords and
 * Colors arrays, tags each word with its group number 1 to 5, and orders them with a binary
 * insertion sort. SelectKeywords walks the text a single time. It looks up each word in KWords by
 * binary search, ignoring ASCII case, and adds colored spans for keywords, operators, comments and
 * quoted strings. It also records the position of every CRLF. Both results go into the instance's
 * settings object, which LineOfCaret later searches to turn a caret position into a line number.
 * UpdateKeywords runs the scan again unless the old and new values are equal.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using static lanvaria.UI.Classes.CStatic;

namespace lanvaria.UI
{
	/// <summary>
	/// Produces coloring spans for T-SQL text. The five keyword arrays and the merged, sorted table
	/// built from them are static and shared by all instances. Each instance owns its own settings
	/// object, and every call to SelectKeywords fills that object again and returns it.
	/// </summary>
	public class SQLKeywords : IKeywords
	{
		/// <summary>
		/// Colors are indexed by group number minus one: a word from keywords1 uses entry 0, a word
		/// from keywords2 uses entry 1, and so on up to keywords5 at entry 4. Entry 1 is also used
		/// for operator and punctuation characters, so those share a color with the keywords2
		/// words.
		/// </summary>
		private static Color[] ColorTable = {Color.Blue, Color.Gray, Color.Fuchsia, Color.FromArgb(0,176,0), Color.Maroon};
		/// <summary>
		/// Group 1 words, tagged 1 and drawn in ColorTable[0], Blue. Every entry is lowercase, and
		/// the lookup depends on that: Compare lowers only the text side of the comparison. An
		/// entry holding an uppercase letter could therefore never match any text.
		/// </summary>
		private static string[] keywords1 = {"absolute","action","add","after","alter","ansi_defaults","ansi_null_dflt_off",
												"ansi_null_dflt_on","ansi_nulls","ansi_padding","ansi_warnings","arithabort","arithignore",
												"as","asc","at","authorization","backup","begin","bigint","binary","bit","break","browse",
												"bulk","by","cascade","char","character","check","checkpoint","close","clustered",
												"collate","column","commit","compute","concat","concat_null_yields_null","confirm",
												"connect","connection","constraint","contains","containstable","context_info","continue",
												"controlrow","create","cube","current","current_date","current_time","cursor",
												"cursor_close_on_commit","database","date","dateformat","datetime","dbcc","deadlock_priority",
												"deallocate","dec","decimal","declare","default","delay","delete","deny","desc","description",
												"disable_def_cnst_chk","disk","distinct","distributed","double","drop","dummy","dump","dynamic",
												"else", "end", "errlvl","errorexit","escape","except","exec","execute","exit","false","fetch","file","fillfactor",
												"fips_flagger","first","float","fmtonly","for","forceplan","foreign","format","freetext",
												"freetexttable","from","full","function","global","goto","grant","group","grouping","having",
												"holdlock","hour","html","id","identity","identity_insert","identitycol","if","ignore","image",
												"implicit_transactions","index","inner","insensitive","insert","int","intersect","into","io",
												"is","isolation","key","kill","last","level","lineno","load","max","merge","millisecond","min",
												"minute","modify","money","move","name","national","nchar","next","no","nocheck","nocount",
												"noexec","nonclustered","ntext","numeric","numeric_roundabort","nvarchar","of","off","offsets",
												"on","once","only","open","opendatasource","openquery","openrowset","openxml","option","order","out",
												"over","parseonly","partial","percent","perm","permanent","plan","precision","prepare","primary",
												"print","prior","privileges","proc","procedure","processexit","profile","public","query_governor_cost_limit",
												"quoted_identifier","raiserror","read","readtext","real","reconfigure","references","remote_proc_transactions",
												"repeatable","replication","restore","restrict","return","returns","revoke","rollback","rowguidcol",
												"rows","rowversion","rule","save","schema","scroll","second","section","securityaudit","select",
												"sequence","serializable","set","setuser","showplan","showplan_all","showplan_text","shutdown","smalldate",
												"smalldatetime","smallint","smallmoney","sql_variant","static","statistics","sysname","table","tape",
												"temp","temporary","text","then","time","timestamp","tinyint","to","top","tran","transaction","translation","trigger",
												"true","truncate","tsequal","uncommitted","union","unique","uniqueidentifier","update","updatetext","use",
												"values","varbinary","varchar","varying","view","waitfor","week","weekday","when","where","while",
												"with","work","writetext","xact_abort","xml"};
		/// <summary>
		/// Group 2: the logical, set and join words, tagged 2 and drawn in ColorTable[1], Gray.
		/// Because operator characters use that same entry, these words look the same as the
		/// punctuation around them.
		/// </summary>
		private static string[] keywords2 = {"all","and","any","between","cross","exists","in","join","like","not","null","or","outer","some"};
		private static string[] keywords3 = {"@@connections","@@count","@@cpu_busy","@@cursor_rows","@@datefirst","@@dbts","@@error","@@error",
												"@@fetch_status","@@identity","@@identity","@@idle","@@io_busy","@@langid","@@language","@@lock_timeout",
												"@@max_connections","@@max_precision","@@nestlevel","@@options","@@pack_received","@@pack_sent","@@packet_errors",
												"@@procid","@@remserver","@@rowcount","@@rowcount","@@servername","@@servicename","@@spid","@@textsize","@@timeticks",
												"@@total_errors","@@total_read","@@total_write","@@trancount","@@trancount","@@version","abs","acos","app_name",
												"ascii","asin","atan","atn2","avg","binary_checksum","case","cast","ceiling","charindex","checksum","checksum_agg",
												"coalesce","col_length","col_name","collationproperty","columnproperty","convert","cos","cot","count","count_big",
												"current_timestamp","current_timestamp","current_user","current_user","cursor_status","databaseproperty",
												"databasepropertyex","datalength","dateadd","datediff","datename","datename","datepart","day","db_id","db_name",
												"degrees","difference","exp","file_id","file_name","filegroup_id","filegroup_name","filegroupproperty","fileproperty",
												"floor","formatmessage","formatmessage","fulltextcatalogproperty","fulltextserviceproperty","getansinull","getansinull",
												"getdate","getdate","getutcdate","getutcdate","host_id","host_id","host_name","host_name","ident_current",
												"ident_incr","ident_incr","ident_seed","ident_seed","index_col","indexkey_property","indexproperty","is_member",
												"is_srvrolemember","isdate","isnull","isnumeric","left","len","log","log10","lower","ltrim","month","newid",
												"newid","nullif","object_id","object_name","objectproperty","parsename","patindex","permissions","permissions",
												"pi","power","quotename","radians","rand","replace","replicate","reverse","right","round","rtrim","scope_identity",
												"serverproperty","session_user","session_user","sessionproperty","sign","sin","soundex","space","sql_variant_property",
												"sqrt","square","stats_date","stats_date","stdev","stdevp","str","stuff","substring","sum","suser_id","suser_name",
												"suser_sid","suser_sname","system_user","system_user","tan","textptr","textptr","textvalid","type_name","typeproperty",
												"unicode","upper","user","user_id","user_name","user_name","var","varp","year"};
		/// <summary>
		/// Group 4, tagged 4 and drawn in ColorTable[3]. These names are matched only as whole
		/// words in open text. Inside [ ] or double quotes the scanner skips the name without
		/// looking it up, so a bracketed name is not colored.
		/// </summary>
		private static string[] keywords4 = {"sysaltfiles","syscacheobjects","syscharsets","syscolumns","syscomments","sysconfigures",
												"sysconstraints","syscurconfigs","syscursorcolumns","syscursorrefs","syscursors",
												"syscursortables","sysdatabases","sysdepends","sysdevices","sysfilegroups","sysfiles",
												"sysfiles1","sysforeignkeys","sysfulltextcatalogs","sysfulltextnotify","sysindexes",
												"sysindexkeys","syslanguages","syslockinfo","syslocks","syslogins","sysmembers",
												"sysmessages","sysobjects","sysoledbusers","sysopentapes","sysperfinfo","syspermissions",
												"sysprocesses","sysproperties","sysprotects","sysreferences","sysremote_catalogs",
												"sysremote_column_privileges","sysremote_columns","sysremote_foreign_keys",
												"sysremote_indexes","sysremote_primary_keys","sysremote_provider_types","sysremote_schemata",
												"sysremote_statistics","sysremote_table_privileges","sysremote_tables",
												"sysremote_views","sysremotelogins","syssegments","sysservers","system","systypes",
												"sysusers","sysxlogins"};
		/// <summary>
		/// Group 5, tagged 5 and drawn in ColorTable[4], Maroon. It is the largest list, but its
		/// size affects only the one-time sort in the constructor. Each later lookup is a binary
		/// search over the merged table, so it takes only a few comparisons per word.
		/// </summary>
		private static string[] keywords5 = {"fn_get_sql","fn_helpcollations","fn_listextendedproperty",
												"fn_msfulltext","fn_servershareddrives","fn_trace_geteventinfo",
												"fn_trace_getfilterinfo","fn_trace_getinfo","fn_trace_gettable",
												"fn_virtualfilestats","fn_virtualservernodes","ms_sqlctrs_users",
												"sp_activedirectory_obj","sp_activedirectory_scp","sp_activedirectory_start",
												"sp_add_agent_parameter","sp_add_agent_profile","sp_add_data_file_recover_suspect_db",
												"sp_add_datatype_mapping","sp_add_file_recover_suspect_db","sp_add_log_file_recover_suspect_db",
												"sp_add_server_sortinfo","sp_add_server_sortinfo75","sp_addalias","sp_addapprole",
												"sp_addarticle","sp_adddistpublisher","sp_adddistributiondb","sp_adddistributor",
												"sp_addextendedproc","sp_addextendedproperty","sp_addgroup","sp_addlinkedserver",
												"sp_addlinkedsrvlogin","sp_addlogin","sp_addmergealternatepublisher",
												"sp_addmergearticle","sp_addmergefilter","sp_addmergepublication",
												"sp_addmergepullsubscription","sp_addmergepullsubscription_agent",
												"sp_addmergesubscription","sp_addmessage","sp_addpublication",
												"sp_addpublication_snapshot","sp_addpublisher","sp_addpullsubscription",
												"sp_addpullsubscription_agent","sp_addqueued_artinfo","sp_addremotelogin",
												"sp_addrole","sp_addrolemember","sp_addscriptexec","sp_addserver",
												"sp_addsrvrolemember","sp_addsubscriber","sp_addsubscriber_schedule",
												"sp_addsubscription","sp_addsynctriggers","sp_addtabletocontents",
												"sp_addtype","sp_addumpdevice","sp_adduser","sp_adjustpublisheridentityrange",
												"sp_altermessage","sp_approlepassword","sp_article_validation",
												"sp_articlecolumn","sp_articlefilter","sp_articlesynctranprocs",
												"sp_articleview","sp_attach_db","sp_attach_single_file_db",
												"sp_attachsubscription","sp_autostats","sp_bcp_dbcmptlevel",
												"sp_bindefault","sp_bindrule","sp_bindsession","sp_blockcnt",
												"sp_browsemergesnapshotfolder","sp_browsesnapshotfolder",
												"sp_catalogs","sp_catalogs_rowset","sp_certify_removable",
												"sp_change_agent_parameter","sp_change_agent_profile",
												"sp_change_subscription_properties","sp_change_users_login",
												"sp_changearticle","sp_changedbowner","sp_changedistpublisher",
												"sp_changedistributiondb","sp_changedistributor_password",
												"sp_changedistributor_property","sp_changegroup","sp_changemergearticle",
												"sp_changemergefilter","sp_changemergepublication","sp_changemergepullsubscription",
												"sp_changemergesubscription","sp_changeobjectowner","sp_changepublication",
												"sp_changesubscriber","sp_changesubscriber_schedule",
												"sp_changesubscription","sp_changesubscriptiondtsinfo",
												"sp_changesubstatus","sp_check_constbytable_rowset",
												"sp_check_constraints_rowset","sp_check_for_sync_trigger",
												"sp_check_publication_access","sp_check_removable",
												"sp_check_removable_sysusers","sp_check_sync_trigger",
												"sp_checknames","sp_cleanupdbreplication","sp_cleanupwebtask",
												"sp_column_privileges","sp_column_privileges_ex","sp_column_privileges_rowset",
												"sp_columns","sp_columns_ex","sp_columns_rowset","sp_configure",
												"sp_convertwebtasks","sp_copymergesnapshot","sp_copysnapshot",
												"sp_copysubscription","sp_create_removable","sp_createmergepalrole",
												"sp_createorphan","sp_createstats","sp_cursor","sp_cursor_list",
												"sp_cursorclose","sp_cursorexecute","sp_cursorfetch","sp_cursoropen",
												"sp_cursoroption","sp_cursorprepare","sp_cursorprepexec","sp_cursorunprepare",
												"sp_cycle_errorlog","sp_databases","sp_datatype_info","sp_db_upgrade","sp_dbcmptlevel",
												"sp_dbfixedrolepermission","sp_dboption","sp_dbremove","sp_ddopen",
												"sp_defaultdb","sp_defaultlanguage","sp_deletemergeconflictrow",
												"sp_denylogin","sp_depends","sp_describe_cursor","sp_describe_cursor_columns",
												"sp_describe_cursor_tables","sp_detach_db","sp_disableagentoffload","sp_diskdefault",
												"sp_distcounters","sp_drop_agent_parameter","sp_drop_agent_profile",
												"sp_dropalias","sp_dropanonymousagent","sp_dropapprole","sp_droparticle",
												"sp_dropdevice","sp_dropdistpublisher","sp_dropdistributiondb",
												"sp_dropdistributor","sp_dropextendedproc","sp_dropextendedproperty","sp_dropgroup",
												"sp_droplinkedsrvlogin","sp_droplogin","sp_dropmergealternatepublisher",
												"sp_dropmergearticle","sp_dropmergefilter","sp_dropmergepublication",
												"sp_dropmergepullsubscription","sp_dropmergesubscription","sp_dropmessage",
												"sp_droporphans","sp_droppublication","sp_droppublisher","sp_droppullsubscription",
												"sp_dropremotelogin","sp_droprole","sp_droprolemember","sp_dropserver",
												"sp_dropsrvrolemember","sp_dropsubscriber","sp_dropsubscription","sp_droptype",
												"sp_dropuser","sp_dropwebtask","sp_dsninfo","sp_enableagentoffload",
												"sp_enum_oledb_providers","sp_enumcodepages","sp_enumcustomresolvers","sp_enumdsn",
												"sp_enumerrorlogs","sp_enumfullsubscribers","sp_enumoledbdatasources","sp_eventlog","sp_execresultset",
												"sp_execute","sp_executesql","sp_expired_subscription_cleanup",
												"sp_fallback_ms_sel_fb_svr","sp_fetchshowcmdsinput","sp_fixindex","sp_fkeys",
												"sp_foreign_keys_rowset","sp_foreignkeys","sp_fulltext_catalog","sp_fulltext_column","sp_fulltext_database",
												"sp_fulltext_getdata","sp_fulltext_service","sp_fulltext_table","sp_generate_agent_parameter",
												"sp_generatefilters","sp_get_distributor","sp_getagentoffloadinfo","sp_getapplock",
												"sp_getarticlepkcolbitmap","sp_getbindtoken","sp_getmbcscharlen","sp_getmergedeletetype",
												"sp_getqueuedarticlesynctraninfo","sp_getqueuedrows","sp_getschemalock","sp_getsqlqueueversion",
												"sp_getsubscriptiondtspackagename","sp_gettypestring","sp_grant_publication_access","sp_grantdbaccess",
												"sp_grantlogin","sp_help","sp_help_agent_default","sp_help_agent_parameter",
												"sp_help_agent_profile","sp_help_datatype_mapping","sp_help_fulltext_catalogs",
												"sp_help_fulltext_catalogs_cursor","sp_help_fulltext_columns","sp_help_fulltext_columns_cursor",
												"sp_help_fulltext_tables","sp_help_fulltext_tables_cursor","sp_help_publication_access",
												"sp_helpallowmerge_publication","sp_helparticle",
												"sp_helparticlecolumns","sp_helparticledts","sp_helpconstraint",
												"sp_helpdb","sp_helpdbfixedrole","sp_helpdevice","sp_helpdistpublisher",
												"sp_helpdistributiondb","sp_helpdistributor","sp_helpdistributor_properties","sp_helpextendedproc",
												"sp_helpfile","sp_helpfilegroup","sp_helpgroup","sp_helpindex","sp_helplanguage","sp_helplinkedsrvlogin",
												"sp_helplog","sp_helplogins","sp_helpmergealternatepublisher","sp_helpmergearticle",
												"sp_helpmergearticlecolumn","sp_helpmergearticleconflicts","sp_helpmergecleanupwait",
												"sp_helpmergeconflictrows","sp_helpmergedeleteconflictrows","sp_helpmergefilter",
												"sp_helpmergepublication","sp_helpmergepullsubscription","sp_helpmergesubscription",
												"sp_helpntgroup","sp_helppublication","sp_helppublicationsync",
												"sp_helppullsubscription","sp_helpremotelogin","sp_helpreplfailovermode","sp_helpreplicationdb",
												"sp_helpreplicationdboption","sp_helpreplicationoption","sp_helprole","sp_helprolemember",
												"sp_helprotect","sp_helpserver","sp_helpsort","sp_helpsql","sp_helpsrvrole",
												"sp_helpsrvrolemember","sp_helpstats","sp_helpsubscriberinfo",
												"sp_helpsubscription","sp_helpsubscription_properties",
												"sp_helpsubscriptionjobname","sp_helptext","sp_helptrigger","sp_helpuser",
												"sp_indexes","sp_indexes_rowset","sp_indexoption","sp_instdist",
												"sp_invalidate_textptr","sp_isarticlecolbitset","sp_ismbcsleadbyte",
												"sp_ivindexhasnullcols","sp_link_publication","sp_linkedservers","sp_linkedservers_rowset",
												"sp_lock","sp_logdevice","sp_makewebtask","sp_marksubscriptionvalidation","sp_mergearticlecolumn",
												"sp_mergecleanupmetadata","sp_mergecompletecleanup","sp_mergedummyupdate",
												"sp_mergemetadataretentioncleanup","sp_mergepreparecleanup",
												"sp_mergesubscription_cleanup","sp_monitor","sp_ms_marksystemobject",
												"sp_ms_replication_installed","sp_ms_upd_sysobj_category","sp_msacquireheadofqueuelock",
												"sp_msacquireserverresourcefordynamicsnapshot","sp_msacquireslotlock",
												"sp_msactivate_auto_sub","sp_msadd_compensating_cmd",
												"sp_msadd_distributor_alerts_and_responses","sp_msadd_mergereplcommand",
												"sp_msadd_repl_job","sp_msaddanonymousreplica","sp_msaddexecarticle","sp_msaddguidcolumn",
												"sp_msaddguidindex","sp_msaddinitialarticle","sp_msaddinitialpublication",
												"sp_msaddinitialschemaarticle","sp_msaddinitialsubscription",
												"sp_msaddlogin_implicit_ntlogin","sp_msaddmergedynamicsnapshotjob",
												"sp_msaddmergepub_snapshot","sp_msaddmergeschemaarticle",
												"sp_msaddmergetriggers","sp_msaddoffloadparameter","sp_msaddpub_snapshot",
												"sp_msaddpubtocontents","sp_msaddschemaarticle","sp_msaddupdatetrigger",
												"sp_msadduser_implicit_ntlogin","sp_msadjustmergeidentity","sp_msagent_access_check",
												"sp_msalreadyhavegeneration","sp_msareallcolumnscomputed","sp_msarticlecleanup",
												"sp_msarticlecol","sp_msarticlecolstatus","sp_msbelongs",
												"sp_msbumpupcomplevel","sp_mschange_mergearticle","sp_mschange_priority",
												"sp_mschange_retention","sp_mschangearticleresolver","sp_mschangemergeschemaarticle",
												"sp_mschangeobjectowner","sp_mschangeschemaarticle","sp_mscheck_agent_instance",
												"sp_mscheck_subscription","sp_mscheck_uid_owns_anything",
												"sp_mscheckatpublisher","sp_mscheckexistsgeneration","sp_mscheckidentityrange",
												"sp_mscheckmergereplication","sp_mscheckmetadatamatch",
												"sp_mschecksnapshotstatus","sp_mscheckvalidsystables","sp_mschunkgeneration",
												"sp_mscleandbobjectsforreplication","sp_mscleanup_conflict","sp_mscleanup_conflict_table",
												"sp_mscleanup_metadata","sp_mscleanup_publication_adinfo",
												"sp_mscleanup_zeroartnick_genhistory","sp_mscleanupdynsnapshotvws",
												"sp_mscleanupforpullreinit","sp_mscleanupmergepublisher",
												"sp_mscleanupmergepublisherdb","sp_mscleanuptask","sp_msclearcolumnbit",
												"sp_mscompletecleanup","sp_mscomputearticlescreationorder",
												"sp_mscomputemergearticlescreationorder","sp_mscomputemergeunresolvedrefs",
												"sp_mscomputeunresolvedrefs","sp_mscontractsubsnb","sp_mscopyregvalue",
												"sp_mscopyscriptfile","sp_mscopysnapshot","sp_mscreate_dist_tables",
												"sp_mscreate_distributor_tables","sp_mscreate_mergesystables",
												"sp_mscreate_pub_tables","sp_mscreate_replication_checkup_agent",
												"sp_mscreate_replication_status_table","sp_mscreate_sub_tables",
												"sp_mscreatebeforetable","sp_mscreatedupkeyupdatequery",
												"sp_mscreateglobalreplica","sp_mscreateretry","sp_msdbuseraccess","sp_msdbuserpriv",
												"sp_msdefer_check","sp_msdelete_specifiedcontents","sp_msdeletecontents",
												"sp_msdeletepushagent","sp_msdeleteretry","sp_msdeletetranconflictrow","sp_msdelgenzero",
												"sp_msdelrow","sp_msdelsubrows","sp_msdelsubrowsbatch","sp_msdependencies","sp_msdoesfilterhaveparent",
												"sp_msdrop_6x_replication_agent","sp_msdrop_distributor_alerts_and_responses",
												"sp_msdrop_expired_mergesubscription","sp_msdrop_expired_subscription",
												"sp_msdrop_mergesystables","sp_msdrop_object","sp_msdrop_pub_tables","sp_msdrop_replcom","sp_msdrop_repltran","sp_msdrop_rladmin",
												"sp_msdrop_rlcore","sp_msdrop_rlrecon",
												"sp_msdroparticleconstraints","sp_msdroparticleprocs","sp_msdroparticletombstones","sp_msdroparticletriggers",
												"sp_msdropconstraints","sp_msdropdynsnapshotvws","sp_msdropfkreferencingarticle","sp_msdropmergedynamicsnapshotjob","sp_msdropmergepub_snapshot",
												"sp_msdropretry","sp_msdroptemptable","sp_msdummyupdate","sp_msenum3rdpartypublications","sp_msenum_misc_agents","sp_msenum_replication_agents",
												"sp_msenum_replication_job","sp_msenum_replqueues","sp_msenum_replsqlqueues","sp_msenumallpublications","sp_msenumallsubscriptions",
												"sp_msenumchanges","sp_msenumchanges_direct","sp_msenumchanges_pal",
												"sp_msenumcolumns","sp_msenumdeletesmetadata","sp_msenumgenerations",
												"sp_msenummergepublications","sp_msenumpartialchanges",
												"sp_msenumpartialchanges_direct","sp_msenumpartialchanges_pal",
												"sp_msenumpartialdeletes","sp_msenumpubreferences","sp_msenumreplicas",
												"sp_msenumretries","sp_msenumschemachange","sp_msenumschemachange_70",
												"sp_msenumschemachange_80","sp_msenumschemachange_80sp3",
												"sp_msenumsubscriptions","sp_msenumthirdpartypublicationvendornames",
												"sp_msenumtranpublications","sp_msestimatemergesnapshotworkload",
												"sp_msestimatesnapshotworkload","sp_msevalsubscriberinfo",
												"sp_msexclause","sp_msexpandbelongs","sp_msexpandnotbelongs",
												"sp_msexpandsubsnb","sp_msexternalfkreferences","sp_msfetchidentityrange",
												"sp_msfillupmissingcols","sp_msfilterclause","sp_msfix_6x_tasks","sp_msfixlineageversions",
												"sp_msfixupagentoffloadinfo","sp_msfixupaltsnapshotfolder","sp_msfixupbeforeimagetables",
												"sp_msfixupdistributorinfo","sp_msfixupdistributorsecurity",
												"sp_msfixupftpinfo","sp_msfixupsharedagentproperties","sp_msfixupuseftp","sp_msfixupworkingdirectory",
												"sp_msflush_access_cache","sp_msflush_command","sp_msforeach_worker","sp_msforeachdb",
												"sp_msforeachtable","sp_msgen_sync_tran_procs","sp_msgenreplnickname",
												"sp_msgentablenickname","sp_msget_agent_names","sp_msget_attach_state","sp_msget_col_position","sp_msget_colinfo","sp_msget_current_activity",
												"sp_msget_file_existence","sp_msget_jobstate","sp_msget_load_hint",
												"sp_msget_map_position","sp_msget_mergepullsubsagent_owner","sp_msget_oledbinfo",
												"sp_msget_publication_from_taskname","sp_msget_publisher_rpc","sp_msget_pullsubsagent_owner",
												"sp_msget_qualified_name","sp_msget_setup_paths","sp_msget_shared_agent","sp_msget_subtypedatasrc",
												"sp_msget_synctran_column","sp_msget_synctran_commands","sp_msget_type","sp_msgetalertinfo",
												"sp_msgetarticlereinitvalue","sp_msgetbeforetableinsert","sp_msgetchangecount","sp_msgetcolordinalfromcolname",
												"sp_msgetcolumnlist","sp_msgetconflictinsertproc","sp_msgetconflicttablename","sp_msgetlastrecgen",
												"sp_msgetlastsentgen","sp_msgetlastsentrecgens","sp_msgetlastupdatedtime","sp_msgetmakegenerationapplock",
												"sp_msgetmergelastupdatedtime","sp_msgetmetadatabatch","sp_msgetonerow","sp_msgetpubinfo","sp_msgetreplicainfo",
												"sp_msgetreplnick","sp_msgetrowmetadata","sp_msgetserverproperties",
												"sp_msgetsubscriberinfo","sp_msgettablecontents","sp_msgettools_path","sp_msgettrancftsrcrow",
												"sp_msgettranconflictname","sp_msgettranconflictrow","sp_msgettranlastupdatedtime","sp_msgettypestringudt","sp_msgetversion",
												"sp_msgetviewcolumnlist","sp_msguidtostr","sp_mshasdbaccess","sp_mshelp_distdb","sp_mshelp_identity_property",
												"sp_mshelp_replication_status","sp_mshelp_replication_table","sp_mshelpalterbeforetable","sp_mshelpcolumns",
												"sp_mshelpconflictpublications","sp_mshelpcreatebeforetable","sp_mshelpdestowner",
												"sp_mshelpfulltextindex","sp_mshelpfulltextscript","sp_mshelpindex","sp_mshelpmergearticles",
												"sp_mshelpmergeconflictcounts","sp_mshelpmergeconflictpublications","sp_mshelpmergedynamicsnapshotjob",
												"sp_mshelpmergeidentity","sp_mshelpmergeschemaarticles","sp_mshelpobjectpublications",
												"sp_mshelpsubscriptionjobname","sp_mshelptranconflictcounts","sp_mshelptranconflictpublications","sp_mshelptype",
												"sp_mshelpvalidationdate",
												"sp_msifexistsremotelogin","sp_msindexcolfrombin","sp_msindexspace","sp_msinit_replication_perfmon",
												"sp_msinit_subscription_agent","sp_msinitdynamicsubscriber",
												"sp_msinsertbeforeimageclause","sp_msinsertcontents","sp_msinsertdeleteconflict",
												"sp_msinserterrorlineage","sp_msinsertgenerationschemachanges","sp_msinsertgenhistory",
												"sp_msinsertschemachange",
												"sp_msinstance_qv","sp_msis_col_replicated","sp_msis_identity_insert",
												"sp_msis_pk_col","sp_msisnonpkukupdateinconflict","sp_msispkupdateinconflict","sp_msispulldistributionjobnamegenerated",
												"sp_msispullmergejobnamegenerated","sp_mskilldb","sp_msload_replication_status",
												"sp_mslocalizeinterruptedgenerations","sp_mslocktable",
												"sp_msloginmappings","sp_msmakearticleprocs","sp_msmakeconflictinsertproc",
												"sp_msmakeconflicttable","sp_msmakectsview","sp_msmakedynsnapshotvws",
												"sp_msmakedynsnapshotvws_longdef","sp_msmakeexpandproc","sp_msmakegeneration",
												"sp_msmakeinsertproc","sp_msmakejoinfilter","sp_msmakeselectproc",
												"sp_msmakesystableviews","sp_msmaketempinsertproc","sp_msmaketrancftproc","sp_msmakeupdateproc",
												"sp_msmakeviewproc","sp_msmaptype","sp_msmark_proc_norepl","sp_msmarkreplinfo",
												"sp_msmarkschemaobject","sp_msmatchkey","sp_msmergepublishdb",
												"sp_msmergesubscribedb","sp_msmergeupdatelastsyncinfo","sp_msobjectprivs",
												"sp_msobjsearch","sp_mspad_command","sp_mspost_auto_proc","sp_msprep_exclusive","sp_msprepare_mergearticle",
												"sp_msprepare_sub_for_detach","sp_mspreparecleanup",
												"sp_mspropagateschematorepubs","sp_msproxiedmetadata","sp_mspub_adjust_identity","sp_mspublicationcleanup",
												"sp_mspublicationview","sp_mspublishdb","sp_mspurgecontentsorphans",
												"sp_msquerysubtype","sp_msquiescecheck","sp_msquiesceforcleanup","sp_msquiescetriggersoff","sp_msquiescetriggerson",
												"sp_msreenable_check","sp_msrefcnt","sp_msregistersubscription","sp_msreinit_article","sp_msreinit_failed_subscriptions","sp_msreinit_hub","sp_msreinitmergepublication",
												"sp_msreleasemakegenerationapplock","sp_msreleaseslotlock",
												"sp_msremove_mergereplcommand","sp_msremove_userscript",
												"sp_msremovedbreplication","sp_msremoveoffloadparameter","sp_msrepl_addrolemember","sp_msrepl_backup_complete","sp_msrepl_backup_start",
												"sp_msrepl_check_server","sp_msrepl_dbrole","sp_msrepl_droprolemember",
												"sp_msrepl_fixpalrole","sp_msrepl_gettype_mappings","sp_msrepl_isdbowner","sp_msrepl_linkedservers_rowset",
												"sp_msrepl_pal_rolecheck",
												"sp_msrepl_schema","sp_msrepl_startup","sp_msrepl_validate_dts_package","sp_msreplcheck_connection",
												"sp_msreplcheck_name",
												"sp_msreplcheck_permission","sp_msreplcheck_publish","sp_msreplcheck_pull",
												"sp_msreplcheck_qv","sp_msreplcheck_subscribe","sp_msreplcheckoffloadserver",
												"sp_msreplicationcompatlevel","sp_msreplraiserror","sp_msreplrole","sp_msreplsup_table_has_pk",
												"sp_msreplupdateschema","sp_msreseed","sp_msreset_attach_state","sp_msreset_queue",
												"sp_msreset_queued_reinit","sp_msreset_synctran_bit","sp_msrestore_sub","sp_msrestore_sub_merge","sp_msrestore_sub_tran",
												"sp_msretrieve_mergepublication","sp_msretrieve_publication",
												"sp_msretrieve_publication_attributes","sp_msscript_article_view",
												"sp_msscript_beginproc","sp_msscript_begintrig1","sp_msscript_begintrig2","sp_msscript_compensating_insert",
												"sp_msscript_compensating_send",
												"sp_msscript_delete_pubwins","sp_msscript_delete_statement",
												"sp_msscript_delete_subwins","sp_msscript_dri","sp_msscript_endproc",
												"sp_msscript_endtrig","sp_msscript_executionmode_stmt",
												"sp_msscript_insert_pubwins","sp_msscript_insert_statement",
												"sp_msscript_insert_subwins","sp_msscript_missing_row_check","sp_msscript_multirow_trigger",
												"sp_msscript_params","sp_msscript_pkvar_assignment","sp_msscript_procbodystart",
												"sp_msscript_pub_upd_trig","sp_msscript_security",
												"sp_msscript_singlerow_trigger","sp_msscript_sync_del_proc",
												"sp_msscript_sync_del_trig","sp_msscript_sync_ins_proc",
												"sp_msscript_sync_ins_trig","sp_msscript_sync_upd_proc",
												"sp_msscript_sync_upd_trig","sp_msscript_trigger_assignment","sp_msscript_trigger_exec_rpc",
												"sp_msscript_trigger_fetch_statement",
												"sp_msscript_trigger_update_checks","sp_msscript_trigger_updates","sp_msscript_trigger_variables",
												"sp_msscript_trigger_version_updates","sp_msscript_update_pubwins",
												"sp_msscript_update_statement","sp_msscript_update_subwins",
												"sp_msscript_validate_subscription","sp_msscript_where_clause","sp_msscriptdatabase","sp_msscriptdb_worker","sp_msscriptdelconflictfinder",
												"sp_msscriptinsertconflictfinder","sp_msscriptmvastable",
												"sp_msscriptmvastableidx","sp_msscriptmvastablenci","sp_msscriptmvastablepkc",
												"sp_msscriptupdateconflictfinder","sp_msscriptviewproc","sp_mssendtosqlqueue",
												"sp_msset_current_activity","sp_msset_sub_guid","sp_msset_subscription_properties",
												"sp_mssetaccesslist","sp_mssetalertinfo","sp_mssetartprocs","sp_mssetbit",
												"sp_mssetconflictscript","sp_mssetconflicttable","sp_mssetcontext_replagent",
												"sp_mssetfilteredstatus","sp_mssetfilterparent","sp_mssethighestversion",
												"sp_mssetlastrecgen","sp_mssetlastsentgen","sp_mssetreplicainfo","sp_mssetreplicastatus",
												"sp_mssetrowmetadata","sp_mssetserverproperties","sp_mssetsubscriberinfo",
												"sp_mssettopology","sp_mssetupbelongs","sp_mssetupbelongs_withoutviewproc",
												"sp_mssetupnotbelongs","sp_mssetupworktables","sp_mssharedfixeddisk",
												"sp_mssqldmo70_version","sp_mssqldmo80_version","sp_mssqlole65_version",
												"sp_mssqlole_version","sp_mssub_check_identity","sp_mssub_cleanup_orphans","sp_mssub_cleanup_prop_table",
												"sp_mssub_set_identity","sp_mssubscription_enabled_for_syncmgr","sp_mssubscriptionvalidated","sp_mssubsetpublication",
												"sp_mssubst_filter_name","sp_mssubst_filter_names",
												"sp_mstable_has_unique_index","sp_mstable_not_modifiable","sp_mstablechecks",
												"sp_mstablekeys","sp_mstablenamefromnick","sp_mstablenickname","sp_mstablerefs","sp_mstablespace",
												"sp_mstestbit","sp_msunc_to_drive","sp_msuniquecolname",
												"sp_msuniquename","sp_msuniqueobjectname","sp_msuniquetempname",
												"sp_msunmarkifneeded","sp_msunmarkreplinfo","sp_msunmarkschemaobject",
												"sp_msunregistersubscription","sp_msupdate_agenttype_default",
												"sp_msupdate_mqserver_distdb","sp_msupdate_mqserver_subdb",
												"sp_msupdate_replication_status","sp_msupdatecontents","sp_msupdategenhistory","sp_msupdatelastsyncinfo","sp_msupdateschemachange",
												"sp_msupdatesharedagentproperties","sp_msupdatesysmergearticles","sp_msupg_createcatalogcomputedcols",
												"sp_msupg_dosystabcatalogupgrades","sp_msupg_dropcatalogcomputedcols",
												"sp_msupg_recreatecatalogfaketables","sp_msupg_recreatesystemviews","sp_msupg_removesystemcomputedcolumns",
												"sp_msupg_upgradecatalog","sp_msupgradeconflicttable","sp_msuplineageversion",
												"sp_msvalidate_agent_parameter","sp_msvalidate_subscription","sp_msvalidatearticle",
												"sp_msverifytranfilter","sp_oacreate","sp_oadestroy","sp_oageterrorinfo","sp_oagetproperty","sp_oamethod",
												"sp_oasetproperty","sp_oastop","sp_objectfilegroup",
												"sp_oledb_column_constraints","sp_oledb_database","sp_oledb_defdb","sp_oledb_deflang",
												"sp_oledb_indexinfo","sp_oledb_language","sp_oledb_ro_usrname","sp_oledbinfo",
												"sp_password","sp_pkeys","sp_populateqtraninfo","sp_prepare",
												"sp_prepexec","sp_prepexecrpc","sp_primary_keys_rowset","sp_primarykeys",
												"sp_procedure_params_rowset","sp_procedures_rowset","sp_processmail",
												"sp_procoption","sp_prop_oledb_provider","sp_provider_types_rowset",
												"sp_publication_validation","sp_publishdb","sp_readerrorlog",
												"sp_readwebtask","sp_recompile","sp_refreshsubscriptions","sp_refreshview",
												"sp_reinitmergepullsubscription","sp_reinitmergesubscription",
												"sp_reinitpullsubscription","sp_reinitsubscription","sp_releaseapplock",
												"sp_releaseschemalock","sp_remoteoption","sp_remove_tempdb_file","sp_removedbreplication",
												"sp_removesrvreplication","sp_rename","sp_renamedb","sp_repladdcolumn",
												"sp_replcmds","sp_replcounters","sp_repldeletequeuedtran","sp_repldone",
												"sp_repldropcolumn","sp_replflush","sp_replica","sp_replication_agent_checkup","sp_replicationdboption",
												"sp_replicationoption","sp_replincrementlsn","sp_replincrementlsn_internal",
												"sp_replpostcmd","sp_replpostschema","sp_replpostsyncstatus","sp_replpostsyncstatus_int","sp_replproberemoteserver",
												"sp_replqueuemonitor","sp_replrestart","sp_replscriptuniquekeywhereclause",
												"sp_replsendtoqueue","sp_replsetoriginator","sp_replsetoriginator_internal",
												"sp_replsetoriginator_pal","sp_replsetsyncstatus","sp_replshowcmds",
												"sp_replsqlqgetrows","sp_replsync","sp_repltablehasnonpkuniquekey",
												"sp_repltrans","sp_replupdateschema","sp_replwritetovarbin","sp_reset_connection",
												"sp_resetstatus","sp_resolve_logins","sp_restoredbreplication","sp_resyncexecute",
												"sp_resyncexecutesql","sp_resyncmergesubscription","sp_resyncprepare",
												"sp_resyncuniquetable","sp_revoke_publication_access","sp_revokedbaccess",
												"sp_revokelogin","sp_runwebtask","sp_schemata_rowset","sp_script_insertforcftresolution",
												"sp_script_reconciliation_delproc","sp_script_reconciliation_insproc",
												"sp_script_reconciliation_xdelproc","sp_script_synctran_commands","sp_scriptdelproc",
												"sp_scriptdynamicupdproc","sp_scriptinsproc",
												"sp_scriptmappedupdproc","sp_scriptpkwhereclause",
												"sp_scriptpublicationcustomprocs","sp_scriptpubwinsrefreshcursorvars","sp_scriptreconwhereclause",
												"sp_scriptsubconflicttable","sp_scriptupdateparams","sp_scriptupdproc",
												"sp_scriptxdelproc","sp_scriptxupdproc","sp_sdidebug",
												"sp_server_info","sp_serveroption","sp_setapprole","sp_setnetname",
												"sp_setreplfailovermode","sp_settriggerorder","sp_setuserbylogin",
												"sp_showrowreplicainfo","sp_spaceused","sp_special_columns",
												"sp_sproc_columns","sp_sqlexec","sp_srvrolepermission","sp_statistics",
												"sp_statistics_rowset","sp_stored_procedures","sp_subscribe","sp_subscription_cleanup",
												"sp_table_constraints_rowset","sp_table_privileges","sp_table_privileges_ex",
												"sp_table_privileges_rowset","sp_table_statistics_rowset",
												"sp_table_validation","sp_tablecollations","sp_tableoption",
												"sp_tables","sp_tables_ex","sp_tables_info_rowset","sp_tables_rowset",
												"sp_tableswc","sp_tempdbspace","sp_trace_create","sp_trace_generateevent","sp_trace_getdata",
												"sp_trace_setevent","sp_trace_setfilter","sp_trace_setstatus",
												"sp_unbindefault","sp_unbindrule","sp_unprepare","sp_unsubscribe",
												"sp_updateextendedproperty","sp_updatestats","sp_user_counter1","sp_user_counter10",
												"sp_user_counter2","sp_user_counter3","sp_user_counter4","sp_user_counter5",
												"sp_user_counter6","sp_user_counter7","sp_user_counter8","sp_user_counter9",
												"sp_validatelogins","sp_validatemergepublication","sp_validatemergepullsubscription","sp_validatemergesubscription","sp_validatepropertyinputs","sp_validlang","sp_validname",
												"sp_verify_publication","sp_vupgrade_distdb","sp_vupgrade_mergetables","sp_vupgrade_mssubscription_properties",
												"sp_vupgrade_publisher","sp_vupgrade_publisherdb","sp_vupgrade_registry","sp_vupgrade_replication",
												"sp_vupgrade_replmsdb","sp_vupgrade_subpass",
												"sp_vupgrade_subscription_databases","sp_vupgrade_subscription_tables",
												"sp_vupgrade_syscol_status","sp_who","sp_who2","sp_xml_preparedocument","sp_xml_removedocument","xp_adsirequest","xp_availablemedia",
												"xp_cleanupwebtask","xp_cmdshell","xp_controlqueueservice","xp_convertwebtask","xp_createprivatequeue",
												"xp_decodequeuecmd","xp_deletemail","xp_deleteprivatequeue","xp_dirtree",
												"xp_displayparamstmt","xp_displayqueuemesgs","xp_dropwebtask","xp_dsninfo",
												"xp_enum_activescriptengines","xp_enum_oledb_providers","xp_enumcodepages",
												"xp_enumdsn","xp_enumerrorlogs","xp_enumgroups","xp_eventlog","xp_execresultset","xp_fileexist","xp_findnextmsg",
												"xp_fixeddrives","xp_get_mapi_default_profile","xp_get_mapi_profiles","xp_get_tape_devices","xp_getadmingroupname","xp_getfiledetails","xp_getnetname",
												"xp_getprotocoldllinfo","xp_grantlogin","xp_instance_regaddmultistring","xp_instance_regdeletekey","xp_instance_regdeletevalue",
												"xp_instance_regenumkeys","xp_instance_regenumvalues","xp_instance_regread","xp_instance_regremovemultistring","xp_instance_regwrite",
												"xp_isntadmin","xp_logevent","xp_loginconfig","xp_logininfo","xp_makecab",
												"xp_makewebtask","xp_mapdown_bitmap","xp_mergelineages","xp_mergexpusage",
												"xp_msadenabled","xp_msadsiobjreg","xp_msadsiobjregdb","xp_msadsireg",
												"xp_msfulltext","xp_mslocalsystem","xp_msnt2000",
												"xp_msplatform","xp_msver","xp_msx_enlist","xp_ntsec_enumdomains",
												"xp_oledbinfo","xp_orbitmap","xp_peekqueue","xp_printstatements",
												"xp_prop_oledb_provider","xp_proxiedmetadata","xp_qv","xp_readerrorlog","xp_readmail",
												"xp_readpkfromqueue","xp_readpkfromvarbin","xp_readwebtask",
												"xp_regaddmultistring","xp_regdeletekey","xp_regdeletevalue","xp_regenumkeys","xp_regenumvalues",
												"xp_regread","xp_regremovemultistring","xp_regwrite","xp_repl_convert_encrypt","xp_repl_encrypt","xp_repl_help_connect",
												"xp_replproberemsrv","xp_resetqueue","xp_revokelogin","xp_runwebtask",
												"xp_sendmail","xp_servicecontrol","xp_setsqlsecurity","xp_showcolv","xp_showlineage",
												"xp_sprintf","xp_sqlagent_enum_jobs","xp_sqlagent_is_starting","xp_sqlagent_monitor","xp_sqlagent_msx_account",
												"xp_sqlagent_notify","xp_sqlagent_param","xp_sqlagent_proxy_account","xp_sqlmaint",
												"xp_sscanf","xp_startmail","xp_stopmail",
												"xp_subdirs","xp_test_mapi_profile","xp_unc_to_drive","xp_unpackcab","xp_updateftssqlaccount","xp_userlock","xp_varbintohexstr" };

		/// <summary>
		/// The merged keyword table, sorted ascending by ordinal character order. It is null until
		/// the first instance is constructed. From then on, every instance and every lookup in
		/// SelectKeywords uses it.
		/// </summary>
		private static string[] KWords = null;
		/// <summary>
		/// Runs parallel to KWords: Colors[n] is the group tag, 1 to 5, of KWords[n], and becomes a
		/// color as ColorTable[Colors[n] - 1]. The sort inserts each word and its tag at the same
		/// index, which keeps the two arrays paired.
		/// </summary>
		private static byte[] Colors = null;
		/// <summary>
		/// Result object for this instance. SelectKeywords overwrites its Lights and CRLFs and
		/// returns this same object. A caller holding an earlier result therefore sees it change
		/// after the next scan. LineOfCaret reads CRLFs from here.
		/// </summary>
		private CMultilineSettings settings = new CMultilineSettings();

		/// <summary>
		/// Builds the shared sorted table the first time any instance is created. Later
		/// constructions find KWords already set and skip the whole block.
		/// </summary>
		public SQLKeywords()
		{
			if (KWords == null)
			{
				// copy keywoards arrays with marking color
				string[] arrKWords = new string[keywords1.Length + keywords2.Length + keywords3.Length + keywords4.Length + keywords5.Length];
				// arrColors runs parallel to arrKWords. Each list's tag is written at exactly the
				// offsets where that list's words were copied.
				byte[] arrColors = new byte[arrKWords.Length];
				// j is the offset in the combined array where the next list starts, and it
				// advances by each list's length. For example, keywords2 has 14 words: they fill
				// the 14 slots directly after keywords1, all tagged 2.
				int j = 0;
				string[] kword = keywords1;
				// CopyTo places the whole list at offset j, and the loop below writes the list's
				// tag into the same slots.
				kword.CopyTo(arrKWords, j);
				for (int i = 0; i < kword.Length; i++)
					arrColors[j + i] = 1;
				j += kword.Length;
				kword = keywords2;
				kword.CopyTo(arrKWords, j);
				for (int i = 0; i < kword.Length; i++)
					arrColors[j + i] = 2;
				j += kword.Length;
				kword = keywords3;
				kword.CopyTo(arrKWords, j);
				for (int i = 0; i < kword.Length; i++)
					arrColors[j + i] = 3;
				j += kword.Length;
				kword = keywords4;
				kword.CopyTo(arrKWords, j);
				for (int i = 0; i < kword.Length; i++)
					arrColors[j + i] = 4;
				j += kword.Length;
				kword = keywords5;
				kword.CopyTo(arrKWords, j);
				for (int i = 0; i < kword.Length; i++)
					arrColors[j + i] = 5;
				j += kword.Length;
				// sort keywords
				System.Collections.ArrayList kw = new System.Collections.ArrayList();
				// cl mirrors kw: each word's tag is inserted into cl at the same index its word
				// goes to in kw.
				System.Collections.ArrayList cl = new System.Collections.ArrayList();
				{
					// Binary insertion sort. Before step i, kw holds the first i words in
					// ascending order. Each new word is inserted where the binary search puts it,
					// so the order is kept after every step.
					int l, e, i;
					for (i = 0; i < arrKWords.Length; i++)
					{
						string s = arrKWords[i];
						// l and e bound the search. l is the last index known to hold a smaller
						// word (-1 for none), and e is the first index known not to (it starts at
						// i, the current end). The first probe is j = i - 1, the largest word so
						// far, so a word that sorts after everything already placed costs one
						// comparison.
						l = -1;
						e = i;
						j = e - 1;
						// The loop stops when l and e are adjacent, and e is then the insertion
						// point. Example with kw = [add, as, select] and s = by: probe 2 (select)
						// sets e = 2, probe 0 (add) sets l = 0, probe 1 (as) sets l = 1, and by is
						// inserted at 2.
						while (e - l > 1)
						{
							// Uses the ordinal Compare, which is the same order the lookups in
							// SelectKeywords rely on; any other ordering here would make those
							// searches miss words. A word equal to one already present is not
							// smaller, so it moves e left and is inserted before the existing
							// copy.
							if (Compare((string)kw[j], s) < 0)
								l = j;
							else
								e = j;
							j = (e + l) / 2;
						}
						// For i = 0, e - l is already 1, so the loop does not run and the first
						// word goes to index 0.
						kw.Insert(e, s);
						cl.Insert(e, arrColors[i]);
					}
				}
				// copy all sorted keywords in one array
				KWords = kw.ToArray(typeof(string)) as string[];
				// ToArray(typeof(byte)) can build a byte array because every element of cl came
				// from the byte array arrColors.
				Colors = cl.ToArray(typeof(byte)) as byte[];
			}
		}

		// compare string with case sensitive
		private static int Compare(string str1, string str2)
		{
			// compare string char by char
			for (int j = Math.Min(str1.Length, str2.Length), i = 0; i < j; i++)
			{
				// Compares raw UTF-16 code values. Among keyword characters, digits come before
				// '@', '@' comes before '_', and '_' comes before lowercase letters. So "@@error"
				// sorts before "abs". Because a shorter prefix sorts first, "sp_who" comes before
				// "sp_who2".
				int ch1 = str1[i];
				int ch2 = str2[i];
				if (ch1 < ch2)
					return -1; // if str1 < str2
				else if (ch1 > ch2)
					return 1; // if str1 > str2
			}
			// if string the same
			if (str1.Length == str2.Length)
				return 0;
			// if only begining the same
			else if (str1.Length < str2.Length)
				return -1; // if str1 < str2
			else
				return 1;  // if str1 > str2
		}
		// compare string with replacing upper case char to low case
		private static int Compare(string str1, int index, int count, string str2)
		{
			// compare string char by char
			for (int j = Math.Min(count, str2.Length), i = 0; i < j; i++)
			{
				// Reads the text in place at index + i instead of taking a substring, so a probe
				// allocates nothing. Only characters from index up to index + count are read.
				int ch1 = str1[i + index];
				// Codes 65 to 90 are 'A' to 'Z', and adding 32 gives the matching lowercase
				// letter. "SELECT" and "Select" therefore both compare equal to the stored
				// "select". Only ASCII letters are folded this way.
				if (ch1 >= 65 && ch1 <= 90)
					ch1 = 32 + ch1;
				// str2 is a KWords entry. It is compared as stored, which works because the lists
				// hold lowercase words.
				int ch2 = str2[i];
				if (ch1 < ch2)
					return -1; // if str1 < str2
				else if (ch1 > ch2)
					return 1; // if str1 > str2
			}
			// if string the same
			if (count == str2.Length)
				return 0;
			// if only begining the same
			else if (count < str2.Length)
				return -1; // if str1 < str2
			else
				return 1;  // if str1 > str2
		}

		// calc index of line of caret in multiline textbox
		private int LineOfCaret(int caretPos)
		{
			// binary search for caret position
			int l = 0;
			// With n real CRLF positions plus the trailing -1, r starts at n + 1, one more than
			// the highest line index n. A probe never goes above current = n, so CRLFs[current -
			// 1] never reaches the trailing -1.
			int r = settings.CRLFs.Length;
			while (r - l > 1)
			{
				// current is the candidate line number. CRLFs[current - 1] is the '\r' that ends
				// the line before it.
				int current = (r + l) / 2;
				if (caretPos >= settings.CRLFs[current - 1] + 2)
					l = current;
				else
					r = current;
			}
			// l counts the lines whose start is at or before caretPos, which gives the 0-based
			// line index. With no CRLFs, CRLFs is [-1], the loop never runs and the result is 0.
			// The result is only meaningful if CRLFs comes from a SelectKeywords call on the text
			// the caret belongs to.
			return l;
		}

		/// <summary>
		/// Walks text once from left to right and fills settings with two results. Lights holds the
		/// colored spans in the order they were found. CRLFs holds, in ascending order, the index
		/// of every '\r' directly followed by '\n', and ends with -1.
		/// </summary>
		public CMultilineSettings SelectKeywords(string text, bool rntoo)
		{
			int Start = Environment.TickCount;
			// Collects CRLF positions as boxed ints; it becomes settings.CRLFs at the end.
			System.Collections.ArrayList crlfs = new System.Collections.ArrayList();
			System.Collections.ArrayList lights = new System.Collections.ArrayList();
			int wordStart = -1;		// if not in word = -1, else index of start of word
			int count = text.Length;
			// The comment, string and bracket branches below move i forward themselves, so one
			// pass of this loop can consume many characters.
			for (int i = 0; i < count; i++)
			{
				char ch = text[i];
				// if char is letter, digit or '_' or '#'
				if (((ch >= '@') && (ch <= 'Z') || (ch >= 'a') && (ch <= 'z') || (ch >= '0') && (ch <= '9') || ch == '_' || ch == '#'))
				{
					// A word is a run of '@', ASCII letters, digits, '_' and '#'; the range '@' to
					// 'Z' covers '@' and the uppercase letters. Any other character ends the word,
					// including a space, '[' or a non-ASCII letter. Only the first character of a
					// run sets wordStart.
					if (wordStart == -1)
						wordStart = i;
				}
				else
				{
					// The word ends at i, so its length is i - wordStart. It is checked before the
					// current character is handled, because the branches below may move i forward.
					if (wordStart != -1)
					{
						// binary search of word in arr of keywords
						int j, r = -1, k = KWords.Length;
						// Binary search of KWords with exclusive bounds r and k. The do-while
						// probes once before testing the bounds, which works because KWords holds
						// the five merged lists. On a match, j is left at the matching index, and
						// Colors[j] gives its group.
						bool found = false;
						do
						{
							j = (k + r) / 2;
							// The word is text[wordStart] up to but not including text[i],
							// compared without copying. Example: in "select 1", the space at i = 6
							// ends a word of length 6. "select" is in keywords1, so it is drawn in
							// ColorTable[0].
							int compare = Compare(text, wordStart, i - wordStart, KWords[j]);
							if (compare > 0)
								r = j;
							else if (compare < 0)
								k = j;
							else
							{
								found = true;
								break;   // found
							}
						} while (k - r > 1);
						// if word foundd mark word with corresponding color
						if (found)
						{
							StrMeasure.CLight ltSQLKey = new StrMeasure.CLight();
							ltSQLKey.Index = wordStart;
							ltSQLKey.Count = i - wordStart;
							// Colors holds 1 to 5, so subtracting 1 gives a valid ColorTable
							// index. Example: "and" carries tag 2 and is drawn in ColorTable[1];
							// "@@rowcount" carries tag 3 and is drawn in ColorTable[2].
							ltSQLKey.Color = ColorTable[Colors[j] - 1];
							lights.Add(ltSQLKey);
						}
					}
					// Only a "\r\n" pair is recorded, at the index of its '\r'; a lone '\n' or
					// '\r' adds no line position. The i > 0 test keeps text[i - 1] in range at the
					// very start.
					if (ch == '\n' && i > 0 && text[i - 1] == '\r')
						crlfs.Add(i - 1);
					else if (ch == '.' || ch == ',' || ch == '+' || ch == '~' || ch == '*' || ch == '&' || ch == '|'
						|| ch == '^' || ch == '%' || ch == '(' || ch == ')')
					{
						// Each of these characters gets a one-character span in ColorTable[1]. A
						// character that matches none of the branches gets no span at all, for
						// example a space, ';' or a lone '!'.
						StrMeasure.CLight ltPunct = new StrMeasure.CLight();
						ltPunct.Index = i;
						ltPunct.Count = 1;
						ltPunct.Color = ColorTable[1];
						lights.Add(ltPunct);
					}
					else if (ch == '=' || ch == '<' || ch == '>')
					{
						StrMeasure.CLight ltPunct = new StrMeasure.CLight();
						// A '!' just before the operator extends the span back over it, so "!=",
						// "!<" and "!>" each become one two-character span. "<>", "<=" and ">="
						// instead produce two adjacent one-character spans.
						if (i > 0 && text[i - 1] == '!')
						{
							ltPunct.Index = i - 1;
							ltPunct.Count = 2;
						}
						else
						{
							ltPunct.Index = i;
							ltPunct.Count = 1;
						}
						ltPunct.Color = ColorTable[1];
						lights.Add(ltPunct);
					}
					else if (ch == '-')
					{
						// Two dashes start a line comment; a single '-' is an operator. The i <
						// count - 1 test keeps text[i + 1] in range at the end of the text.
						if (i < count - 1 && text[i + 1] == '-')
						{
							int j = i;
							// i skips the two dashes and then runs ahead through the comment. Only
							// a "\r\n" pair ends the comment, and it is recorded here because the
							// outer loop's i++ steps past the '\n' without testing it.
							i += 2;
							for (; i < count; i++)
							{
								ch = text[i];
								if (ch == '\n' && text[i - 1] == '\r')
								{
									crlfs.Add(i - 1);
									break;
								}
							}
							StrMeasure.CLight ltComment = new StrMeasure.CLight();
							ltComment.Index = j;
							// When the scan stopped at a '\n', the span ends before the '\r'.
							// Example: in "--x\r\ny" the scan stops at i = 4, so Count is 4 - 0 -
							// 1 = 3, covering "--x". If no CRLF follows, i equals count and the
							// span runs to the end of the text.
							ltComment.Count = (i < count) ? i - j - 1 : count - j;
							// Both comment branches use this fixed RGB color rather than an entry
							// of ColorTable.
							ltComment.Color = Color.FromArgb(0x00, 0x80, 0x80);
							lights.Add(ltComment);
						}
						else
						{
							StrMeasure.CLight ltPunct = new StrMeasure.CLight();
							ltPunct.Index = i;
							ltPunct.Count = 1;
							ltPunct.Color = ColorTable[1];
							lights.Add(ltPunct);
						}
					}
					else if (ch == '/')
					{
						// '/' followed by '*' opens a block comment. Otherwise '/' is a
						// one-character operator span.
						if (i < count - 1 && text[i + 1] == '*')
						{
							int j = i;
							i += 2;
							for (; i < count; i++)
							{
								ch = text[i];
								// Line breaks inside a block comment are still collected, so the
								// line positions within the comment stay in CRLFs.
								if (ch == '\n' && text[i - 1] == '\r')
									crlfs.Add(i - 1);
								// The comment ends at the first '/' whose previous character is
								// '*'. i then points at that '/'.
								if (ch == '/' && text[i - 1] == '*')
									break;
							}
							StrMeasure.CLight ltComment = new StrMeasure.CLight();
							ltComment.Index = j;
							ltComment.Count = (i < count) ? i - j + 1 : count - j;
							ltComment.Color = Color.FromArgb(0x00, 0x80, 0x80);
							lights.Add(ltComment);
						}
						else
						{
							StrMeasure.CLight ltPunct = new StrMeasure.CLight();
							ltPunct.Index = i;
							ltPunct.Count = 1;
							ltPunct.Color = ColorTable[1];
							lights.Add(ltPunct);
						}
					}
					else if (ch == '\'')
					{
						// A single quote opens a string literal. It runs to the next single quote,
						// even across line breaks, and the positions of those breaks are still
						// recorded.
						int j = i;
						i++;
						for (; i < count; i++)
						{
							ch = text[i];
							if (ch == '\'')
								break;
							else if (ch == '\n' && text[i - 1] == '\r')
								crlfs.Add(i - 1);
						}
						StrMeasure.CLight ltString = new StrMeasure.CLight();
						ltString.Index = j;
						// Count covers both quotes: "'ab'" stops at i = 3 and gives 3 - 0 + 1 = 4.
						// A doubled quote such as 'it''s' is read as two literals, "'it'" and
						// "'s'". This happens because the outer loop resumes just after the first
						// closing quote, and the next quote opens a new literal. Both literals are
						// red and touch each other.
						ltString.Count = (i < count) ? i - j + 1 : count - j;
						ltString.Color = Color.Red;
						lights.Add(ltString);
					}
					else if (ch == '[')
					{
						// A bracketed name is skipped without any span, so a word inside it, such
						// as [order], is neither looked up nor colored. The skip stops at ']' or
						// at the next "\r\n" pair, recording that pair. An unclosed bracket skips
						// to the end of the text.
						i++;
						for (; i < count; i++)
						{
							ch = text[i];
							if (ch == ']')
								break;
							else if (ch == '\n' && text[i - 1] == '\r')
							{
								crlfs.Add(i - 1);
								break;
							}
						}
					}
					else if (ch == '"')
					{
						// A double-quoted name is skipped the same way as a bracketed one. It gets
						// no span and stops at the closing '"' or at the next "\r\n".
						i++;
						for (; i < count; i++)
						{
							ch = text[i];
							if (ch == '"')
								break;
							else if (ch == '\n' && text[i - 1] == '\r')
							{
								crlfs.Add(i - 1);
								break;
							}
						}
					}
					// Reset after every non-word character, including after the skipping branches
					// above, so the next word character starts a new word.
					wordStart = -1;
				}
			}
			// A word that runs to the very end of the text has no trailing character to end it, so
			// it is looked up here with length count - wordStart.
			if (wordStart != -1)
			{
				// binary search
				int i, r = -1, k = KWords.Length;
				bool found = false;
				do
				{
					i = (k + r) / 2;
					// Same lookup as inside the loop, with the word running to the end of the
					// text. Example: in "order by name" (count 13), "name" starts at 9 and is
					// checked with length 4. It is found in keywords1 and drawn in ColorTable[0].
					int compare = Compare(text, wordStart, count - wordStart, KWords[i]);
					if (compare > 0)
						r = i;
					else if (compare < 0)
						k = i;
					else
					{
						found = true;
						break;   // found
					}
				} while (k - r > 1);
				if (found)
				{
					StrMeasure.CLight ltSQLKey = new StrMeasure.CLight();
					ltSQLKey.Index = wordStart;
					ltSQLKey.Count = count - wordStart;
					// i is the index where the search stopped, which is the matching entry when
					// found is true.
					ltSQLKey.Color = ColorTable[Colors[i] - 1];
					lights.Add(ltSQLKey);
				}
			}
			// The trailing -1 comes after the real positions, so CRLFs is never empty; text
			// without CRLF pairs yields just [-1]. LineOfCaret never reads this last element.
			crlfs.Add(-1);
			// Lights is null rather than an empty array when the text produced no spans, so code
			// reading settings has to allow for null.
			settings.Lights = (lights.Count == 0) ? null : (lights.ToArray(typeof(StrMeasure.CLight)) as StrMeasure.CLight[]);
			settings.CRLFs = crlfs.ToArray(typeof(int)) as int[];
			Start = Environment.TickCount - Start;
			// Returns this instance's settings object itself, the same object on every call.
			return settings;
		}

		/// <summary>
		/// Refreshes the coloring after an edit. If oldValue equals newValue, nothing is rescanned
		/// and the previous result is returned unchanged. Any other edit, including an insertion
		/// with an empty oldValue, rescans all of text; index does not narrow the scan.
		/// </summary>
		public CMultilineSettings UpdateKeywords(string text, string oldValue, string newValue, int index)
		{
			if (oldValue == newValue)
				return settings;
			if (oldValue == "")
				return SelectKeywords(text, false);
			return SelectKeywords(text, false);
		}
	}
}
