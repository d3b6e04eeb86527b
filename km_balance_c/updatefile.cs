/*
 * Property-only classes for a result reply carrying a code, a message, a row count and a list of
 * file URLs with version numbers.
 */
using System.Windows.Forms;
using Newtonsoft.Json;

public class FilePoduct
{
  public string file_url { get; set; }
  public string Version_no { get; set; }
}

public class Filestr
{
  public string ResultCode { get; set; }
  public string ResultMsg { get; set; }
  public string TotalRows { get; set; }  
  public FilePoduct[] file { get; set; }
}
