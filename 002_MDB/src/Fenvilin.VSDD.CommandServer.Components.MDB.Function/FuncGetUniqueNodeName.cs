/*
 * Derives the next three-digit node name for a component, process and sequence by reading the
 * stored node name from the tool setup data and adding one. It falls back to "000" when nothing
 * usable is found.
 */
using System.Collections;
using System.Text;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetUniqueNodeName : BaseFunction
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="funcData"></param>
        public FuncGetUniqueNodeName(FuncData funcData)
            : base(funcData)
        {

        }

        /// <param name="ctx"></param>
        /// <param name="componentId"></param>
        /// <param name="processId"></param>
        /// <param name="sequenceId"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string GetUniqueNodeName(CommandContext ctx, string componentId, string processId, string sequenceId)
        {
            Hashtable ht = new Hashtable();
            ht.Add("@ComponentID", componentId);
            ht.Add("@ProcessID", processId);
            ht.Add("@SequenceID", sequenceId);

            // Returned unchanged when the reader yields no row or the first row's NodeName is not
            // an integer.
            string ret = "000";//initial value

            using (VSDDDataReader rd = FuncData.DBManager.GetServerHandlingToolSetup().GetTSNodeNameByComponentIdAndProcessIdAndSeqID(ht))
            {
                while (rd.Read())
                {
                    int tmp;
                    // Only whichever row the reader returns first is used; for example "041"
                    // parses to 41, becomes 42 and is formatted as "042".
                    if (int.TryParse(rd.GetString("NodeName"), out tmp))
                    {
                        tmp++;
                        // The "000" format pads to at least three digits but does not truncate, so
                        // 999 becomes "1000".
                        ret = tmp.ToString("000");
                    }
                    logger.Debug("Unique nodeName:" + ret);
                    break;
                }
            }
            
            return ret;
        }
    }
}
