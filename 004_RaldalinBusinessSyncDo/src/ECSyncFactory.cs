/*
 * Picks one set of product, config and order implementations from a version key and returns them
 * through shared interfaces. The static constructor fills a table that maps each key to a
 * type-name prefix. On each call, GetInstance reads the active key from
 * WebConfigHelper.GetVersion, looks up its prefix in that table and appends a fixed class name. It
 * then loads that type from the executing assembly by reflection and creates it. The three public
 * getters differ only in the class name and the interface they cast to, and each call builds a new
 * object.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
namespace Raldalin.Business.SyncDo
{
    /// <summary>
    /// The class has only static members, so callers use the getters directly and never construct
    /// it.
    /// </summary>
    public class ECSyncFactory
    {

        /// <summary>
        /// Maps a version key to a namespace prefix. The prefix is joined with ".Product",
        /// ".Config" or ".Order" to give a full type name. Lookups use the default ordinal,
        /// case-sensitive string comparer, so a key must match exactly. The field is public and
        /// writable, so anything that replaces it or changes its entries changes what every later
        /// call creates.
        /// </summary>
        public static Dictionary<string, string> versionAssemblyDic = null;
        /// <summary>
        /// Runs once, before the factory is first used, so the table is full before any getter
        /// reads it. Dictionary.Add throws on a repeated key. That would make the type initializer
        /// fail, and every later call to this class would throw TypeInitializationException, so
        /// each new key must be unique.
        /// </summary>
        static ECSyncFactory()
        {
            versionAssemblyDic = new Dictionary<string, string>();
            // Values do not share one namespace layout. Some use a ".Software." segment and some
            // use ".Version.", and each value must spell the real namespace exactly, or GetType
            // later returns null.
            versionAssemblyDic.Add("GRASP_BZ_V41", "Raldalin.Business.SyncDo.Software.GRASP.GRASPV41");
            versionAssemblyDic.Add("DRP_OBNOTEC", "Raldalin.Business.SyncDo.Version.GRASP.DRP_OBNOTEC");
            

            // The key and the class name can differ in spelling. For example, the key "CMSQ2++98"
            // maps to the prefix ending "CMSQ2jj98". The key must match what GetVersion returns,
            // and the value must match the code namespace.
            versionAssemblyDic.Add("CMSQ2++98", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj98");
            versionAssemblyDic.Add("CMSQ2++110", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj110");
            versionAssemblyDic.Add("CMSQ2+111", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2j111");
            versionAssemblyDic.Add("CMSQ2_Top+120", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ120");
            versionAssemblyDic.Add("CMSQ2_Top+130", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130");
            versionAssemblyDic.Add("CMSQ2_Top+135", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ135");
            versionAssemblyDic.Add("CMSQ2_Top+140", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ140");
            versionAssemblyDic.Add("CMSQ2_Top+145", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ145");
            versionAssemblyDic.Add("CMSQ2_Top+148", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQ148");
            versionAssemblyDic.Add("CMSQ_NET_130", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET130");
            versionAssemblyDic.Add("CMSQ_NET_135", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET135");
            versionAssemblyDic.Add("CMSQ_NET_140", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET140");
            versionAssemblyDic.Add("CMSQ_NET_145", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET145");
            versionAssemblyDic.Add("CMSQ_NET_148", "Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET148");
            versionAssemblyDic.Add("CMSQ_NET_158", "Raldalin.Business.SyncDo.Version.CMSQ.CMSQNET158");

            
            // The entries are grouped by prefix only for reading. The order of Add calls has no
            // effect on lookups.
            versionAssemblyDic.Add("ERP_A8_V37", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V37");
            versionAssemblyDic.Add("ERP_A8_2011R1V63", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011R1V63");
            versionAssemblyDic.Add("ERP_A8_2011V81", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V81");
            versionAssemblyDic.Add("ERP_A8_2011V61", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V61");
            versionAssemblyDic.Add("ERP_A8_V82", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V82");
            versionAssemblyDic.Add("ERP_A8_V90", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90");
            versionAssemblyDic.Add("ERP_A8_V90_SP5", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90_SP5");
            versionAssemblyDic.Add("ERP_A8_V91", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V91");
            versionAssemblyDic.Add("ERP_A8_V92", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V92");
            versionAssemblyDic.Add("ERP_A8_V93", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V93");
            versionAssemblyDic.Add("ERP_A8_V94", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V94");
            versionAssemblyDic.Add("ERP_A8_V95", "Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V95");
            versionAssemblyDic.Add("ERP_A8_V96", "Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V96");
            versionAssemblyDic.Add("ERP_A8_V97", "Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V97");
            versionAssemblyDic.Add("ERP_A8_V98", "Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V98");
            versionAssemblyDic.Add("ERP_A8_V988", "Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V988");
            versionAssemblyDic.Add("ERP_A8_V991", "Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V991");
            versionAssemblyDic.Add("ERP_V3_II_V91", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91");
            versionAssemblyDic.Add("ERP_V3_II_V91_SP1", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91_SP1");
            versionAssemblyDic.Add("ERP_V3_II_V92", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V92");
            versionAssemblyDic.Add("ERP_V3_II_V93", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V93");
            versionAssemblyDic.Add("ERP_V3_II_V94", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V94");
            versionAssemblyDic.Add("ERP_V3_II_V95", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V95");
            versionAssemblyDic.Add("ERP_V3_II_V96", "Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V96");
            versionAssemblyDic.Add("ERP_V3_II_V97", "Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V97");
            versionAssemblyDic.Add("ERP_V3_II_V98", "Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V98");
            versionAssemblyDic.Add("ERP_V3_II_V988", "Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V988");
            versionAssemblyDic.Add("ERP_V3II_Top_90", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_Top_90");
            versionAssemblyDic.Add("ERP_V3_V90_SP6", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_V90_SP6");
            versionAssemblyDic.Add("ERP_V3_II_60", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_60");
            versionAssemblyDic.Add("ERP_V3_40", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_40");
            versionAssemblyDic.Add("ERP_V3II81", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_81");
            versionAssemblyDic.Add("ERP_V3II815", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_815");
            versionAssemblyDic.Add("ERP_V3II82", "Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_82");




            // The key "FZ_S_II+_Top51" gives the prefix ending "FZ_S_II_jia_Top51", so a
            // ".Product" request resolves to a type in that namespace.
            versionAssemblyDic.Add("FZ_S_II+45", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_45");
            versionAssemblyDic.Add("FZ_S_II+_Top51", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_jia_Top51");
            versionAssemblyDic.Add("FZ_NET_II61", "Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_61");

            versionAssemblyDic.Add("FZ_S_II+_Top551", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_551");
            versionAssemblyDic.Add("FZ_S_II+_Top55", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_55");
            versionAssemblyDic.Add("FZ_S_II+_Top541", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_541");
            versionAssemblyDic.Add("FZ_S_II+_Top54", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_54");
            versionAssemblyDic.Add("FZ_S_II+_Top85", "Raldalin.Business.SyncDo.Version.FZ.FZ_S_II_Top85");
            versionAssemblyDic.Add("FZ_S_II_J_531", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_531");   
            versionAssemblyDic.Add("FZ_S_II_top_53", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_53");
            versionAssemblyDic.Add("FZ_S_II_top_52", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_52");
            versionAssemblyDic.Add("FZ_S_II_51", "Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_51");
            versionAssemblyDic.Add("FZ_NET_II_top_62", "Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_62");
            versionAssemblyDic.Add("FZ_NET_II_top_66", "Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_66");
            versionAssemblyDic.Add("FZ_NET_II_top_81", "Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_81");
            versionAssemblyDic.Add("FZ_NET_II_top_82", "Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_82");
            versionAssemblyDic.Add("FZ_NET_II_top_83", "Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_83");
            versionAssemblyDic.Add("FZ_NET_II_top_90", "Raldalin.Business.SyncDo.Version.FZ.FZ_NET_II_top_90");
  
            versionAssemblyDic.Add("GM_T8_Top111", "Raldalin.Business.SyncDo.Software.GongMao.GM_T8_Top111");
            versionAssemblyDic.Add("GM_T9_Top111", "Raldalin.Business.SyncDo.Software.GongMao.GM_T9_Top111");
            versionAssemblyDic.Add("GM_T9_Top158", "Raldalin.Business.SyncDo.Version.GongMao.GM_T9_top158");


            // The keys in this group have no common format, some with "+" or "++" and some
            // without, so each must be matched as written.
            versionAssemblyDic.Add("HHNETV40","Raldalin.Business.SyncDo.Software.HuiHuang.HHNETV40");
            versionAssemblyDic.Add("HH2+92", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2j92");
            versionAssemblyDic.Add("HH2+101", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1001");
            versionAssemblyDic.Add("HH2++101", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj101");
            versionAssemblyDic.Add("HH2+1011", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1011");
            versionAssemblyDic.Add("HH2+102", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2j102");
            versionAssemblyDic.Add("HH2+103", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2j103");
            versionAssemblyDic.Add("HH2103", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2103");
            versionAssemblyDic.Add("HH2105", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2j105");
            versionAssemblyDic.Add("HH21051","Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1051");
            versionAssemblyDic.Add("HH2106", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2106");
            versionAssemblyDic.Add("HH2111", "Raldalin.Business.SyncDo.Version.HuiHuang.HH2111");
            versionAssemblyDic.Add("HH2125", "Raldalin.Business.SyncDo.Version.HuiHuang.HH2125");
            versionAssemblyDic.Add("HH2128", "Raldalin.Business.SyncDo.Version.HuiHuang.HH2128");
            versionAssemblyDic.Add("HH131", "Raldalin.Business.SyncDo.Software.HuiHuang.HH131");
            versionAssemblyDic.Add("HH132", "Raldalin.Business.SyncDo.Software.HuiHuang.HH132");
            versionAssemblyDic.Add("HH2++92", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj92");
            versionAssemblyDic.Add("HH2++1001", "Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj1001");
            versionAssemblyDic.Add("HH2Top1001", "Raldalin.Business.SyncDo.Software.HuiHuang.HH21001");

            versionAssemblyDic.Add("QF_2008_V50","Raldalin.Business.SyncDo.Software.QFBJ.QF_2008_V50");
            versionAssemblyDic.Add("QF_II_top_V711", "Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V711");
            versionAssemblyDic.Add("QF_II_top_V741", "Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V741");
            versionAssemblyDic.Add("QF_II_top_V823", "Raldalin.Business.SyncDo.Version.QF.QF_II_top_V823");
            versionAssemblyDic.Add("QF_II_top_V825", "Raldalin.Business.SyncDo.Version.QF.QF_II_top_V825");
            versionAssemblyDic.Add("QF_III_top_V93", "Raldalin.Business.SyncDo.Version.QF.QF_III_top_V93");


            // This is the last entry. A key missing from the table makes every getter throw
            // KeyNotFoundException from the indexer in GetInstance.
            versionAssemblyDic.Add("QP_3S_V31", "Raldalin.Business.SyncDo.Software.QPQX.QP_3S_V31");
        }
        /// <summary>
        /// Chooses which class name GetInstance appends. It is private, so only the three public
        /// getters below pick a value.
        /// </summary>
        private enum ClassName
        {
            Product, Config, Order
        }
        /// <summary>
        /// Builds the full type name and creates an instance of it. For example, the key
        /// "CMSQ_NET_140" with Product gives
        /// "Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET140.Product". T must be an interface or
        /// base that the created class implements, or the final cast throws InvalidCastException.
        /// </summary>
        private static T GetInstance<T>(ClassName name)
        {
            string clazzPrefix = WebConfigHelper.GetVersion();
            // A key not in the table throws KeyNotFoundException, and a null key throws
            // ArgumentNullException. Nothing here catches either one, so the getter's caller
            // receives the exception.
            string version = versionAssemblyDic[clazzPrefix];

            // Only Product and Config are tested. Any other value, including Order, falls through
            // to ".Order".
            if (name == ClassName.Product)
            {
                version += ".Product";
            }
            else if (name == ClassName.Config)
            {
                version += ".Config";
            }
            else
            {
                version += ".Order";
            }
            // This searches only the assembly that holds this factory. The dotted name finds a
            // top-level type in the namespace named by the prefix, not a nested class, because
            // nested types need "+" in a reflection name. If no such type exists, GetType returns
            // null.
            Type t = System.Reflection.Assembly.GetExecutingAssembly().GetType(version);
            // If the type is null, CreateInstance throws ArgumentNullException. The type also
            // needs a public parameterless constructor, and each call returns a new object.
            return (T)Activator.CreateInstance(t);
        }
        /// <summary>
        /// Returns a new product implementation for the configured version on every call, so
        /// callers do not share state through this method.
        /// </summary>
        public static Interface.IProduct GetProduct()
        {
            return GetInstance<Interface.IProduct>(ClassName.Product);
        }
        /// <summary>
        /// Works like GetProduct but appends ".Config" and returns the result as IConfig.
        /// </summary>
        public static Interface.IConfig GetConfig()
        {
            return GetInstance<Interface.IConfig>(ClassName.Config);
        }
        /// <summary>
        /// Appends ".Order" through the else branch in GetInstance and returns the result as
        /// IOrder.
        /// </summary>
        public static Interface.IOrder GetOrder()
        {
            return GetInstance<Interface.IOrder>(ClassName.Order);
        }

    }
}
