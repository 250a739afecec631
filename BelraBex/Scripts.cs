using System;
using System.Collections.Generic;
using System.IO;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The database scripts that ship with the program.
    /// </summary>
    public class Scripts
    {
        /// <summary>
        /// The files of Database/Scripts beside the program, each named &lt;ScriptID&gt;_&lt;Name&gt;.sql
        /// (&lt;ScriptID&gt;_&lt;Name&gt;.replication.sql for a script that runs only on a replicated
        /// database), in the order of their IDs. No folder or no file is an empty set. A script's
        /// quotes come doubled, as DBScripts.readScripts puts its text in a string literal.
        /// </summary>
        public static List<DBScriptInfo> GetScripts()
        {
            List<DBScriptInfo> scripts = new List<DBScriptInfo>();
            string folder = Path.Combine(AppContext.BaseDirectory, "Database", "Scripts");
            if (!Directory.Exists(folder))
            {
                return scripts;
            }
            foreach (string file in Directory.GetFiles(folder, "*.sql"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                bool replicationOnly = name.EndsWith(".replication", StringComparison.OrdinalIgnoreCase);
                if (replicationOnly)
                {
                    name = name.Substring(0, name.Length - ".replication".Length);
                }
                int separator = name.IndexOf('_');
                scripts.Add(new DBScriptInfo
                {
                    mScriptID = Convert.ToInt32(separator < 0 ? name : name.Substring(0, separator)),
                    mName = separator < 0 ? name : name.Substring(separator + 1),
                    mReplicationOnly = replicationOnly,
                    mScript = File.ReadAllText(file).Replace("'", "''")
                });
            }
            scripts.Sort((pLeft, pRight) => pLeft.mScriptID.CompareTo(pRight.mScriptID));
            return scripts;
        }
    }
}
