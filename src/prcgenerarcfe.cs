/*
 * Exports a single FECab document to an indented XML file and then flags it in the database. The
 * key given to execute is copied into fields, and initialize builds the one-element buffers and
 * the data store provider. executePrivate then opens cursor 0 (the SELECT), which fills those
 * buffers through the helper's getResults. For each row it copies the buffers into the A-prefixed
 * fields, writes the XML file and runs cursor 1 (the UPDATE) with the same key. initialize must
 * run before executePrivate, because the provider and buffers do not exist until then.
 */
using System;
using System.Globalization;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using GeneXus.Utils;
namespace GeneXus.Programs {
   /// <summary>
   /// Generates the fiscal receipt (CFE) of one FECab document, given by its key: writes the row's
   /// columns to CFE-&lt;EmpresaId&gt;-&lt;yyyyMMdd&gt;-&lt;FECabId&gt;.xml in the working directory and
   /// sets its FEFinInterfase to '1', so that it is no longer pending.
   /// </summary>
   public class prcgenerarcfe : GXProcedure
   {
      public prcgenerarcfe( IGxContext context )
      {
         this.context = context;
         // The caller owns the context, so with IsMain false cleanup leaves the caller's
         // connections open.
         IsMain = false;
         dsDefault = context.GetDataStore("Default");
      }

      /// <summary>
      /// The three arguments together are the complete key that both statements filter on. They are
      /// stored before initialize, which does not reset them.
      /// </summary>
      public void execute( long aP0_EmpresaId ,
                           DateTime aP1_FEFechaAlta ,
                           long aP2_FECabId )
      {
         this.AV8EmpresaId = aP0_EmpresaId;
         this.AV9FEFechaAlta = aP1_FEFechaAlta;
         this.AV10FECabId = aP2_FECabId;
         initialize();
         executePrivate();
      }

      void executePrivate( )
      {
         /* Using cursor P005Z2 */
         pr_default.execute(0, new Object[] {AV8EmpresaId, AV9FEFechaAlta, AV10FECabId});
         // Status 101 means there is no current row. If the key matches nothing, the body never
         // runs, so no file is written and no row is updated.
         while ( (pr_default.getStatus(0) != 101) )
         {
            // The one-element arrays are shared with the provider and hold the current row of
            // cursor 0, in SELECT column order.
            A1EmpresaId = P005Z2_A1EmpresaId[0];
            A2FEFechaAlta = P005Z2_A2FEFechaAlta[0];
            A3FECabId = P005Z2_A3FECabId[0];
            A310FEFacturaEsExterna = P005Z2_A310FEFacturaEsExterna[0];
            A103FECabEstadoFactura = P005Z2_A103FECabEstadoFactura[0];
            A344FEFinInterfase = P005Z2_A344FEFinInterfase[0];
            // InvariantCulture keeps the digits free of group separators. For example, EmpresaId
            // 9005, date 2026-12-01 and FECabId 3 give "CFE-9005-20261201-3.xml". The path is
            // relative, so the file goes to the process's working directory.
            AV11Archivo = "CFE-" + A1EmpresaId.ToString(CultureInfo.InvariantCulture) + "-" + A2FEFechaAlta.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "-" + A3FECabId.ToString(CultureInfo.InvariantCulture) + ".xml";
            // XmlWriter.Create with a path creates the file or overwrites one that already exists,
            // so running the same key again replaces the earlier file.
            AV12XMLWriter = System.Xml.XmlWriter.Create(AV11Archivo, new System.Xml.XmlWriterSettings {Indent = true});
            AV12XMLWriter.WriteStartElement("CFE");
            AV12XMLWriter.WriteElementString("EmpresaId", A1EmpresaId.ToString(CultureInfo.InvariantCulture));
            // The date inside the file is dashed ("2026-12-01"), while the file name uses
            // "20261201".
            AV12XMLWriter.WriteElementString("FEFechaAlta", A2FEFechaAlta.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            AV12XMLWriter.WriteElementString("FECabId", A3FECabId.ToString(CultureInfo.InvariantCulture));
            // The short flag is written as its number, for example "1".
            AV12XMLWriter.WriteElementString("FEFacturaEsExterna", A310FEFacturaEsExterna.ToString(CultureInfo.InvariantCulture));
            AV12XMLWriter.WriteElementString("FECabEstadoFactura", A103FECabEstadoFactura);
            // This writes the value as it was read, before the update below, so a pending document
            // shows "0" in its file.
            AV12XMLWriter.WriteElementString("FEFinInterfase", A344FEFinInterfase);
            AV12XMLWriter.WriteEndElement();
            // Close flushes the writer and releases the file before the database update. If the
            // update then throws, the file already exists while the row stays unchanged.
            AV12XMLWriter.Close();
            // This value is the first parameter of cursor 1. The remaining three parameters repeat
            // the row's key, so only the row just written is flagged.
            A344FEFinInterfase = "1";
            /* Using cursor P005Z3 */
            pr_default.execute(1, new Object[] {A344FEFinInterfase, A1EmpresaId, A2FEFechaAlta, A3FECabId});
            pr_default.readNext(0);
         }
         // An exception anywhere in the loop skips both this close and cleanup.
         pr_default.close(0);
         cleanup();
      }

      public void cleanup( )
      {
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// The six buffers in the first inner array must follow the order getResults writes them
      /// (buf[0] to buf[5]), which is also the SELECT column order. Cursor 1 gets an empty array
      /// because an UPDATE returns no columns.
      /// </summary>
      public override void initialize( )
      {
         AV11Archivo = "";
         P005Z2_A1EmpresaId = new long[1] ;
         P005Z2_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
         P005Z2_A3FECabId = new long[1] ;
         P005Z2_A310FEFacturaEsExterna = new short[1] ;
         P005Z2_A103FECabEstadoFactura = new string[] {""} ;
         P005Z2_A344FEFinInterfase = new string[] {""} ;
         A2FEFechaAlta = DateTime.MinValue;
         A103FECabEstadoFactura = "";
         A344FEFinInterfase = "";
         pr_default = new DataStoreProvider(context, new prcgenerarcfe__default(),
            new Object[][] {
                new Object[] {
               P005Z2_A1EmpresaId, P005Z2_A2FEFechaAlta, P005Z2_A3FECabId, P005Z2_A310FEFacturaEsExterna, P005Z2_A103FECabEstadoFactura, P005Z2_A344FEFinInterfase
               }
               , new Object[] {
               }
            }
         );
         context.Gx_err = 0;
      }

      /// <summary>
      /// Fields with the AV prefix hold the call's arguments and the file name, while fields with
      /// the A prefix hold the current FECab row.
      /// </summary>
      private short A310FEFacturaEsExterna ;
      private long AV8EmpresaId ;
      private long AV10FECabId ;
      private long A1EmpresaId ;
      private long A3FECabId ;
      private string AV11Archivo ;
      private string A103FECabEstadoFactura ;
      private string A344FEFinInterfase ;
      private DateTime AV9FEFechaAlta ;
      private DateTime A2FEFechaAlta ;
      private System.Xml.XmlWriter AV12XMLWriter ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private long[] P005Z2_A1EmpresaId ;
      private DateTime[] P005Z2_A2FEFechaAlta ;
      private long[] P005Z2_A3FECabId ;
      private short[] P005Z2_A310FEFacturaEsExterna ;
      private string[] P005Z2_A103FECabEstadoFactura ;
      private string[] P005Z2_A344FEFinInterfase ;
   }

   /// <summary>
   /// Defines the SQL and parameters of cursors 0 and 1 and maps cursor 0's columns into the
   /// procedure's buffers.
   /// </summary>
   public class prcgenerarcfe__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         // The array positions are the cursor numbers that executePrivate passes: 0 for the SELECT
         // and 1 for the UPDATE.
         cursorDefinitions();
         return new Cursor[]{
          new ForEachCursor(def[0])
         ,new UpdateCursor(def[1])
        };
      }

      /// <summary>
      /// This field is static, so the definitions are built on the first getCursors call and then
      /// shared by every instance.
      /// </summary>
      private static CursorDef[] def;

      private void cursorDefinitions( )
      {
         if ( def == null )
         {
            Object[] prmP005Z2;
            // The parameter order matches the values passed in executePrivate: EmpresaId,
            // FEFechaAlta, FECabId.
            prmP005Z2 = new Object[] {
            new ParDef("AV8EmpresaId",GXType.Int64,10,0) ,
            new ParDef("AV9FEFechaAlta",GXType.Date,8,0) ,
            new ParDef("AV10FECabId",GXType.Int64,10,0)
            };
            Object[] prmP005Z3;
            // FEFinInterfase comes first because executePrivate passes the new flag before the
            // key. Its Char length of 1 holds "1".
            prmP005Z3 = new Object[] {
            new ParDef("FEFinInterfase",GXType.Char,1,0) ,
            new ParDef("EmpresaId",GXType.Int64,10,0) ,
            new ParDef("FEFechaAlta",GXType.Date,8,0) ,
            new ParDef("FECabId",GXType.Int64,10,0)
            };
            // All three key columns are matched by equality, so the ORDER BY only fixes the order
            // among rows sharing that key.
            def= new CursorDef[] {
                new CursorDef("P005Z2", "SELECT EmpresaId, FEFechaAlta, FECabId, FEFacturaEsExterna, FECabEstadoFactura, FEFinInterfase FROM FECab WHERE EmpresaId = :AV8EmpresaId and FEFechaAlta = :AV9FEFechaAlta and FECabId = :AV10FECabId ORDER BY EmpresaId, FEFechaAlta, FECabId ",true, GxErrorMask.GX_NOMASK, false, this,prmP005Z2,1,0,true,true )
               ,new CursorDef("P005Z3", "UPDATE FECab SET FEFinInterfase=:FEFinInterfase  WHERE EmpresaId = :EmpresaId AND FEFechaAlta = :FEFechaAlta AND FECabId = :FECabId", GxErrorMask.GX_NOMASK,prmP005Z3)
            };
         }
      }

      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               // Column ids start at 1 while buffer slots start at 0, so column 5
               // (FECabEstadoFactura) goes to buf[4]. Each string is read with size 1.
               case 0 :
                  ((long[]) buf[0])[0] = rslt.getLong(1);
                  ((DateTime[]) buf[1])[0] = rslt.getGXDate(2);
                  ((long[]) buf[2])[0] = rslt.getLong(3);
                  ((short[]) buf[3])[0] = rslt.getShort(4);
                  ((string[]) buf[4])[0] = rslt.getString(5, 1);
                  ((string[]) buf[5])[0] = rslt.getString(6, 1);
                  // Any other cursor number does nothing, which covers cursor 1, since it has no
                  // result columns.
                  return;
         }
      }

   }
}
