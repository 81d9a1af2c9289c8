#!/bin/bash
# Stands in for installing SQL Server and the product's database: registers the SQL Server stand-in
# (SqlServerStandIn.exe in 001_ECSyncBSUI/bin, so build first) as ADO.NET provider "SqlServerStandIn" in Mono's
# machine.config, then recreates 001_ECSyncBSUI/App_Data/ERPDB.db from table.sql, the ERP_A8_V97 seed and the shop row
# (as the test CreateTable.InertConfigDataByYXD does; key/secret from stubs/shop/Web.config, shop url http://127.0.0.1:810).
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
BIN=$ROOT/001_ECSyncBSUI/bin
MC=/etc/mono/4.5/machine.config
[ -f "$BIN/SqlServerStandIn.exe" ] || { echo "build first: cd $ROOT && dotnet build ECSync.sln" >&2; exit 1; }

if ! grep -q 'invariant="SqlServerStandIn"' "$MC"; then
    sed -i '0,/<DbProviderFactories>/s||<DbProviderFactories>\n\t    <add name="SqlServerStandIn" invariant="SqlServerStandIn" description="SQL Server stand-in over SQLite" type="SqlServerStandIn.StandInFactory, SqlServerStandIn" />|' "$MC"
fi

setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$ROOT/stubs/shop/Web.config"; }
SHOP=$(mktemp --suffix=.sql)
trap 'rm -f "$SHOP"' EXIT
cat >"$SHOP" <<SQL
SET IDENTITY_INSERT [EcShops] ON
INSERT [EcShops] ( [shopid] , [shopcode] , [shopname] , [shopurl] , [appkey] , [appsecret] , [etypeid] ,
    [btypeid] , [ktypeid] , [dtypeid] , [stypeid] , [downorderstatus1] , [downorderstatus2] , [downorderstatus3] , [checkarr] ,
    [softordertype] , [downloadorder] , [rewriteorder] , [uploaduser] , [uploadcustomer] , [uploadsupply] , [uploademployee] ,
    [syncstocksmount] , [jingshouren] , [orderno] , [peisong] , [shouhuoren] , [shouhuorenaddress] , [shouhuorenmobile] ,
    [shouhuorentel] , [whichshop] , [wuliufee] , [yundanhao] , [uploadproduct] , [uploadstock] , [synccuxiaoprice] ,
    [syncpricetrack] , [newuser] , [newcustomer] , [newsupply] , [newproduct] , [newstockmount] , [newcuxiaoprice] ,
    [newpricetrack] , [downloadtuihuodan] , [rebacktuihuodan] , [downyushoukuandan] , [syncprice] , [importordertax] ,
    [payname] , [isUploadStype] , [isUploadStypePrice] ) VALUES ( 1 , '' , N'示例店铺测试' , 'http://127.0.0.1:810' ,
    '$(setting ShopAppKey)' , '$(setting ShopAppSecret)' , '0000100001' , '0000100001' , '00001' , '00001' , '00001' , '1' , '1' , '1' ,
    '2' , '2' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' ,
    '1' , '1' , '1' , '1' , '2' , '2' , '2' , '2' , '2' , '2' , '2' , '1' , '1' , '1' , '1' , '0' , '0' , '0' , '0' )
SET IDENTITY_INSERT [EcShops] OFF
GO
SQL

DB=$ROOT/001_ECSyncBSUI/App_Data/ERPDB.db
rm -f "$DB" "$DB-wal" "$DB-shm"
FILES=()
if [ -f "$ROOT/001_ECSyncBSUI/table.sql" ]; then FILES+=("$ROOT/001_ECSyncBSUI/table.sql"); else echo "no 001_ECSyncBSUI/table.sql: skipped" >&2; fi
FILES+=("$ROOT/stubs/SqlServerStandIn/erp_a8_v97.sql")
[ -f "$ROOT/001_ECSyncBSUI/table.sql" ] && FILES+=("$SHOP")
mono "$BIN/SqlServerStandIn.exe" ERPDB "${FILES[@]}"
echo "provider registered in $MC; database $DB created"
