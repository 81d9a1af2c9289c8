/*
 * Collects pending sync changes for business scopes and their customer, product and employee
 * links. Each method falls back to DatabaseContext.GetSoftDB() when no database is passed and
 * sends two SELECTs as one batch through GetDataSet. It then reads Tables[0] and Tables[1] in that
 * order and maps each row into a model appended to a single list. The first result set holds
 * source rows with no matching EcShop record, and the second holds EcShop records that differ from
 * the source or no longer match it. TOP limits bound how many rows of each kind one call returns.
 */
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.Software;
using System.Collections.Generic;
using System.Data;

namespace Raldalin.Business.SyncDo.Version.QF.QF_II_top_V823
{
    /// <summary>
    /// Overrides the four scope queries of the inherited configuration; the V825 and V93 configs
    /// inherit these overrides without change.
    /// </summary>
    public class Config : Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V741.Config
    {

        public override List<BusinessScopeInfo> GetBusinessScope(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<BusinessScopeInfo> model = new List<BusinessScopeInfo>();
            // Result set 0 holds non-root types (parid not 'root') with LARec other than -1 and no
            // EcShopBusinessScope row. Result set 1 holds stored types whose UserCode or FullName
            // no longer equals the saved Code or Name. Each set is capped at 20, so one call
            // yields at most 40 items; with 25 unmatched types, only 20 come back here.
            string sql = @"
SELECT top 20 l.Rec as LtypeID,l.UserCode as Code,l.FullName as Name,l.LARec as TypeCode,lat.FullName as TypeName FROM lbtype l 
LEFT JOIN EcShopBusinessScope ebs on ebs.LtypeID=l.Rec
LEFT JOIN LAType lat on lat.Rec=l.LARec
where l.parid!='root'
and l.LARec!=-1
and ebs.ID is NULL;
SELECT top 20 l.Rec as LtypeID,l.UserCode as Code,l.FullName as Name,l.LARec as TypeCode,lat.FullName as TypeName  FROM lbtype l 
LEFT JOIN EcShopBusinessScope ebs on ebs.LtypeID=l.Rec
LEFT JOIN LAType lat on lat.Rec=l.LARec
where ebs.ID is not null
and (l.UserCode!=ebs.Code or l.FullName !=ebs.Name)";
            DataSet ds = db.GetDataSet(sql);
            DataTable newdt = ds.Tables[0];
            if (newdt != null && newdt.Rows.Count > 0)
            {
                for (int n = 0; n < newdt.Rows.Count; n++)
                {
                    BusinessScopeInfo info = new BusinessScopeInfo();
                    info.LtypeID = newdt.Rows[n]["LtypeID"].ToString();
                    info.Code = newdt.Rows[n]["Code"].ToString();
                    info.Name = newdt.Rows[n]["Name"].ToString();
                    info.TypeCode = newdt.Rows[n]["TypeCode"].ToString();
                    // ToString on a DBNull value yields an empty string, so a type with no
                    // matching LAType row gets TypeName "" rather than null.
                    info.TypeName = newdt.Rows[n]["TypeName"].ToString();
                    model.Add(info);
                }
            }

            // No field set here separates changed types from new ones; they differ only by order
            // in the list, with new rows first.
            DataTable editdt = ds.Tables[1];
            if (newdt != null && editdt.Rows.Count > 0)
            {
                for (int n = 0; n < editdt.Rows.Count; n++)
                {
                    BusinessScopeInfo info = new BusinessScopeInfo();
                    info.LtypeID = editdt.Rows[n]["LtypeID"].ToString();
                    info.Code = editdt.Rows[n]["Code"].ToString();
                    info.Name = editdt.Rows[n]["Name"].ToString();
                    info.TypeCode = editdt.Rows[n]["TypeCode"].ToString();
                    info.TypeName = editdt.Rows[n]["TypeName"].ToString();
                    model.Add(info);
                }
            }


            return model;


        }

        public override List<BusinessScopeRelation> GetCustomerBusinessScope(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<BusinessScopeRelation> model = new List<BusinessScopeRelation>();
            // Result set 0 holds UnitDealRange pairs of BRec and PtypeClassID missing from
            // EcShopCustomerBusinessScope, only for customers whose btype typeId is in both
            // EcShopCustomer and EcShopSelectCustomer, capped at 3000. Result set 1 holds stored
            // pairs that no longer exist in UnitDealRange, found by the RIGHT JOIN with u.BRec
            // NULL, capped at 300.
            string sql = @"
select top 3000 (select typeid from btype b where b.Rec=u.BRec) as Btypeid,u.BRec,u.PtypeClassID FROM UnitDealRange u 
LEFT JOIN EcShopCustomerBusinessScope e on e.BRec=u.BRec and e.PtypeClassID=u.PtypeClassID
left join btype b on b.Rec=u.BRec 
left join EcShopCustomer ec on ec.CardID=b.typeId
left join EcShopSelectCustomer esc on esc.CardID=ec.CardID
where e.BRec is NULL and ec.CardID is not null and esc.CardID is not null;
select top 300 (select typeid from btype b where b.Rec=e.BRec) as Btypeid,e.BRec,e.PtypeClassID FROM UnitDealRange u
RIGHT JOIN EcShopCustomerBusinessScope e on e.BRec=u.BRec and e.PtypeClassID=u.PtypeClassID
where u.BRec is NULL";
            DataSet ds = db.GetDataSet(sql);
            DataTable newdt = ds.Tables[0];
            if (newdt != null && newdt.Rows.Count > 0)
            {
                for (int n = 0; n < newdt.Rows.Count; n++)
                {
                    BusinessScopeRelation info = new BusinessScopeRelation();
                    info.TypeID = newdt.Rows[n]["Btypeid"].ToString();
                    // int.Parse throws FormatException if BRec or PtypeClassID is NULL, because
                    // DBNull converts to an empty string; the whole call then fails and no list is
                    // returned.
                    info.Rec = int.Parse(newdt.Rows[n]["BRec"].ToString());
                    info.PtypeClassID = int.Parse(newdt.Rows[n]["PtypeClassID"].ToString());
                    // Record 1 tags rows from result set 0 and Record 3 tags rows from result set
                    // 1, the only field set here that tells missing pairs from stale ones.
                    info.Record = 1;
                    model.Add(info);
                }
            }

            DataTable editdt = ds.Tables[1];
            if (editdt != null && editdt.Rows.Count > 0)
            {
                for (int n = 0; n < editdt.Rows.Count; n++)
                {
                    BusinessScopeRelation info = new BusinessScopeRelation();
                    // Btypeid comes from a subquery on btype, so a stored BRec with no btype row
                    // yields an empty TypeID while Rec still holds the number.
                    info.TypeID = editdt.Rows[n]["Btypeid"].ToString();
                    info.Rec = int.Parse(editdt.Rows[n]["BRec"].ToString());
                    info.PtypeClassID = int.Parse(editdt.Rows[n]["PtypeClassID"].ToString());
                    info.Record = 3;
                    model.Add(info);
                }
            }


            return model;
        }

        public override List<BusinessScopeRelation> GetProductBusinessScope(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<BusinessScopeRelation> model = new List<BusinessScopeRelation>();
            // Result set 0 holds PtypeWorkRange pairs missing from EcShopProductBusinessScope,
            // skipping PtypeClassID or LARec of -1 and keeping only products whose typeId is in
            // EcShopSyncUpLoadProducts, capped at 3000. Result set 1 holds stored product pairs
            // with no PtypeWorkRange row left, capped at 300.
            string sql = @"
select top 3000 p.typeId as Ptypeid,pw.PRec,pw.PtypeClassID FROM PtypeWorkRange pw 
LEFT JOIN EcShopProductBusinessScope e on e.PRec=pw.PRec and e.PtypeClassID=pw.PtypeClassID
LEFT JOIN ptype p on p.Rec=pw.PRec 
LEFT JOIN EcShopSyncUpLoadProducts ep on ep.PtypeID=p.typeId
where e.PRec is NULL and pw.PtypeClassID!=-1 and pw.LARec!=-1
and ep.PtypeID is not NULL;
select top 300 (select typeid from ptype p where p.Rec=e.PRec) as Ptypeid,e.PRec,e.PtypeClassID FROM EcShopProductBusinessScope e 
LEFT JOIN PtypeWorkRange pw on e.PRec=pw.PRec and e.PtypeClassID=pw.PtypeClassID
where pw.PRec is NULL 
";
            DataSet ds = db.GetDataSet(sql);
            DataTable newdt = ds.Tables[0];
            if (newdt != null && newdt.Rows.Count > 0)
            {
                for (int n = 0; n < newdt.Rows.Count; n++)
                {
                    BusinessScopeRelation info = new BusinessScopeRelation();
                    info.TypeID = newdt.Rows[n]["Ptypeid"].ToString();
                    info.Rec = int.Parse(newdt.Rows[n]["PRec"].ToString());
                    info.PtypeClassID = int.Parse(newdt.Rows[n]["PtypeClassID"].ToString());
                    info.Record = 1;
                    model.Add(info);
                }
            }

            DataTable editdt = ds.Tables[1];
            if (newdt != null && editdt.Rows.Count > 0)
            {
                for (int n = 0; n < editdt.Rows.Count; n++)
                {
                    BusinessScopeRelation info = new BusinessScopeRelation();
                    info.TypeID = editdt.Rows[n]["Ptypeid"].ToString();
                    info.Rec = int.Parse(editdt.Rows[n]["PRec"].ToString());
                    info.PtypeClassID = int.Parse(editdt.Rows[n]["PtypeClassID"].ToString());
                    info.Record = 3;
                    model.Add(info);
                }
            }


            return model;
        }

        public override List<BusinessScopeRelation> GetEmployeeBusinessScope(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<BusinessScopeRelation> model = new List<BusinessScopeRelation>();
            // Same pattern over etypeWorkRange and EcShopEmployeeBusinessScope, limited to
            // employees whose typeId appears as a cardid in EcShopEmployee. Both result sets are
            // capped at 30, so one call returns at most 60 relations.
            string sql = @"
select top 30 p.typeId as etypeid,pw.eRec,pw.ptypeClassID FROM etypeWorkRange pw 
LEFT JOIN EcShopEmployeeBusinessScope e on e.eRec=pw.eRec and e.ptypeClassID=pw.ptypeClassID
LEFT JOIN employee p on p.Rec=pw.eRec 
LEFT JOIN EcShopEmployee ep on ep.cardid=p.typeId
where e.eRec is NULL and pw.PtypeClassID!=-1 and pw.LARec!=-1
and ep.cardid is not NULL;
select top 30 (select typeid from employee p where p.Rec=e.eRec) as etypeid,e.eRec,e.PtypeClassID FROM EcShopEmployeeBusinessScope e 
LEFT JOIN etypeWorkRange pw on e.eRec=pw.eRec and e.PtypeClassID=pw.PtypeClassID
where pw.eRec is NULL 
";
            DataSet ds = db.GetDataSet(sql);
            DataTable newdt = ds.Tables[0];
            if (newdt != null && newdt.Rows.Count > 0)
            {
                for (int n = 0; n < newdt.Rows.Count; n++)
                {
                    BusinessScopeRelation info = new BusinessScopeRelation();
                    info.TypeID = newdt.Rows[n]["etypeid"].ToString();
                    info.Rec = int.Parse(newdt.Rows[n]["eRec"].ToString());
                    // The first query names this column ptypeClassID; the lookup still finds it
                    // because DataTable column names resolve case-insensitively when no exact-case
                    // match exists.
                    info.PtypeClassID = int.Parse(newdt.Rows[n]["PtypeClassID"].ToString());
                    info.Record = 1;
                    model.Add(info);
                }
            }

            DataTable editdt = ds.Tables[1];
            if (newdt != null && editdt.Rows.Count > 0)
            {
                for (int n = 0; n < editdt.Rows.Count; n++)
                {
                    BusinessScopeRelation info = new BusinessScopeRelation();
                    info.TypeID = editdt.Rows[n]["etypeid"].ToString();
                    // eRec is read from the stored scope row, so it is present even when the
                    // employee row is gone and etypeid comes back empty.
                    info.Rec = int.Parse(editdt.Rows[n]["eRec"].ToString());
                    info.PtypeClassID = int.Parse(editdt.Rows[n]["PtypeClassID"].ToString());
                    info.Record = 3;
                    model.Add(info);
                }
            }


            return model;
        }
    }
}
