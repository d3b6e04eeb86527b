/*
 * Holds the creation scripts for objects this program needs and hands each to
 * Km_CreateDbobj.CreateDbobj along with a fixed version date. Each method returns -1 when that
 * call fails and 1 otherwise, so "already up to date" (0) is also reported as 1.
 */
namespace km_balance_c
{
    public class Km_DbScriptManage
    {
        /*创建函数*/
        public int CreateFunction()
        {
            // The function returns the field at zero-based position @post in @source split by
            // @split, but only counts a field that has a separator after it. For example,
            // ('a,b,c,', ',', 2) gives 'c', while ('a,b,c', ',', 2) gives ''. A @source with no
            // separator gives ''.
            string strSql = @"CREATE function pub_f_xsubs(@source varchar(2048),@split char(1),@post int) 
                             returns varchar(100) 
                             as	 
     	                        begin 
     		                        declare @pos int 
     		                        declare @count int 
     		                        declare @source_bak varchar(2048) 
     		                        select @source_bak = @source 
     		                        select @count = 0 
     		                        select @pos = charindex(@split,@source) 
     		                        if @pos <= 0 return '' 
     		                        while @pos > 0 
     			                        begin 
     				                        select @count = @count + 1  
     				                        select @source = substring(@source,@pos+1,len(@source)) 
     				                        select @pos = charindex(@split,@source) 
     			                        end 
     		                        if @post > @count - 1 return '' 
      		                        declare @i int  
                                   select @i = 1 
     		                        select @pos = charindex(@split,@source_bak) 
     		                        if @pos > 0 select @source_bak = substring(@source_bak,@pos+1,len(@source_bak)) 
     		                        while @i <= @post 
     		                           begin 
     				                        if @i = @post  
     					                        begin 
     						                        select @pos = charindex(@split,@source_bak) 
     						                        select @source_bak = substring(@source_bak,1,@pos-1) 
     					                        end 
     				                        else 
     					                        begin 
     						                        select @pos = charindex(@split,@source_bak) 
     						                        select @source_bak = substring(@source_bak,@pos+1,len(@source_bak)) 
     					                        end 
     					                        select @i = @i + 1 
     			                        end 
     		                        return @source_bak 
     	                        end ";

            // Once a date on or after 2013-7-5 is recorded, later calls return 0 and leave the
            // function untouched; a newer date here forces it to be dropped and recreated.
            if (Km_CreateDbobj.CreateDbobj("function", "pub_f_xsubs", strSql, "2013-7-5", "") == -1)
                return -1;
            return 1;
        }
        /*创建表*/
        public int CreateTable()
        {
            string strSql = @" CREATE  TABLE sys_t_balance_setup			
                             (			
     	                        flow_id NUMERIC(18, 0) IDENTITY(1,1) NOT NULL,		
     	                        sys_version VARCHAR(40) NOT NULL,		--连接程序版本		
     	                        file_path VARCHAR(100) NOT NULL,		--上传ini的路径		
     	                        file_name VARCHAR(40) NOT NULL,			--上传的文件名		
     	                        file_data IMAGE NULL,					--上传的二制进文件		
     	                        up_computer VARCHAR(40)  NULL,			--上传配置文件的电脑名		
     	                        up_time  DATETIME,						--上传的时候		
     	                        memo VARCHAR(255)  NULL					--备注信息		
     	                        PRIMARY KEY(flow_id)		
                             )		";
            // A table is never replaced once it exists, so this date only fills the version row;
            // column changes here will not reach an existing database.
            if (Km_CreateDbobj.CreateDbobj("table", "sys_t_balance_setup", strSql, "2018-12-04", "") == -1)
                return -1;

            return 1;
        }
    }
}
