/*
 * Derives the next twelve-digit sequence ID for a component and process by reading the stored
 * sequence ID from the part processing data and adding one. It falls back to all zeros when
 * nothing usable is found.
 */
using System.Collections;
using System.Text;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetUniqueSequenceId : BaseFunction
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="funcData"></param>
        public FuncGetUniqueSequenceId(FuncData funcData)
            : base(funcData)
        {

        }

        /// <param name="ctx"></param>
        /// <param name="componentId"></param>
        /// <param name="processId"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string GetUniqueSequenceId(CommandContext ctx, string componentId, string processId)
        {
            Hashtable ht = new Hashtable();
            ht.Add("@ComponentID", componentId);
            ht.Add("@ProcessID", processId);

            // Kept when no row is returned or the first row's SequenceID does not parse as an int.
            string ret = "000000000000";//initial value
            
            using (VSDDDataReader rd = FuncData.DBManager.GetServerHandlingPartProcessing().GetPISequenceIdByComponentIdAndProcessId(ht))
            {
                while (rd.Read())
                {
                    int tmp;
                    // Stored values above the int maximum 2147483647 fail this parse and leave the
                    // default; "000000000041" parses to 41 and yields "000000000042".
                    if (int.TryParse(rd.GetString("SequenceID"), out tmp))
                    {
                        tmp++;
                        ret = tmp.ToString("000000000000");
                    }
                    logger.Debug("Unique sequenceID:" + ret);
                    // Leaves after the first row, whatever its value, so later rows are never
                    // read.
                    break;
                }
            }
            
            return ret;
        }
    }
}
