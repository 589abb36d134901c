/*
 * Runs a polling agent for one company. It maps a RUC, given on the command line or by a caller,
 * to a company id. It then keeps selecting pending invoice header rows of that company, hands each
 * to prcgenerarcfe, and sleeps a given number of milliseconds between passes. Main and
 * executeCmdLine parse the arguments and call execute, which copies them into fields, calls
 * initialize to build the row buffers and data store provider, and then runs executePrivate. The
 * helper class agentodoscfe__default defines the three SQL cursors and copies each fetched row
 * into the buffers that initialize registered, matched by cursor index.
 */
using System;
using System.Linq;
using GeneXus.Application;
using GeneXus.Cache;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
using GeneXus.Messaging;
using GeneXus.Messaging.Common;
using GeneXus.Metadata;
using GeneXus.Procedure;
using GeneXus.Services;
using GeneXus.Utils;
namespace GeneXus.Programs {
   public class agentodoscfe : GXProcedure
   {
      /// <summary>
      /// Process entry point. It returns 0 when execute returns normally, and 1 after logging and
      /// printing any exception.
      /// </summary>
      public static int Main( string[] args )
      {
         try
         {
            // Arguments starting with "\config:" are removed and set the configuration file name;
            // the rest stay positional. For example, "\config:app.config" sets the name
            // "app.config", since Substring(8) drops the eight-character prefix.
            System.Collections.ArrayList filteredArgs = new System.Collections.ArrayList();
            foreach (String arg in args)
            {
               if (arg.StartsWith("\\config:"))
                  GeneXus.Configuration.Config.ConfigFileName = arg.Substring(8);
               else
                  filteredArgs.Add(arg);
            }
            args = (string [])(filteredArgs.ToArray(typeof(string)));
            long aP0_EmpresaRUC;
            if ( args.Length > 0 )
            {
               // The first remaining argument is parsed with "." as the decimal separator and
               // truncated by the cast, so "20.9" gives 20; with no argument the RUC is 0.
               aP0_EmpresaRUC=(long)(NumberUtil.Val( args[0], "."));
            }
            else
            {
               aP0_EmpresaRUC=0;
            }
            int aP1_ESPERA;
            if ( args.Length > 1 )
            {
               // The second argument is the pause between polling passes in milliseconds, passed
               // to Thread.Sleep; with no argument it is 0.
               aP1_ESPERA=(int)(NumberUtil.Val( args[1], "."));
            }
            else
            {
               aP1_ESPERA=0;
            }
            new agentodoscfe().execute(ref aP0_EmpresaRUC, ref aP1_ESPERA);
            return 0;
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "Design", e);
            System.Console.WriteLine(e.ToString());
            return 1;
         }
      }

      /// <summary>
      /// Same positional parsing as Main but without the config filter or exception handling, on
      /// this instance and its context.
      /// </summary>
      public void executeCmdLine( String[] args)
      {
         long aP0_EmpresaRUC;
         if ( args.Length > 0 )
         {
            aP0_EmpresaRUC=(long)(NumberUtil.Val( args[0], "."));
         }
         else
         {
            aP0_EmpresaRUC=0;
         }
         int aP1_ESPERA;
         if ( args.Length > 1 )
         {
            aP1_ESPERA=(int)(NumberUtil.Val( args[1], "."));
         }
         else
         {
            aP1_ESPERA=0;
         }
         execute(ref aP0_EmpresaRUC, ref aP1_ESPERA);
      }

      /// <summary>
      /// Standalone construction owns a new context and loads the data stores, so IsMain is true
      /// and cleanup later closes the connections.
      /// </summary>
      public agentodoscfe( )
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsCouldAPP = context.GetDataStore("CouldAPP");
         dsDefault = context.GetDataStore("Default");

         IsMain = true;
         context.SetDefaultTheme("Classic");
      }

      /// <summary>
      /// Construction with a caller's context shares that context; IsMain is false, so cleanup
      /// leaves its connections open.
      /// </summary>
      public agentodoscfe( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsCouldAPP = context.GetDataStore("CouldAPP");
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      /// <summary>
      /// Values are copied in before initialize and copied back afterwards, so a caller sees any
      /// change executePrivate makes to the two fields.
      /// </summary>
      public void execute( ref long aP0_EmpresaRUC ,
                           ref int aP1_ESPERA )
      {
         this.AV10EmpresaRUC = aP0_EmpresaRUC;
         this.AV12ESPERA = aP1_ESPERA;
         initialize();
         executePrivate();
         aP0_EmpresaRUC=this.AV10EmpresaRUC;
         aP1_ESPERA=this.AV12ESPERA;
      }

      /// <summary>
      /// Takes only the RUC, reads the wait time from the aP1_ESPERA field instead of a parameter,
      /// and returns AV12ESPERA as the result.
      /// </summary>
      public int executeUdp( ref long aP0_EmpresaRUC )
      {
         this.AV10EmpresaRUC = aP0_EmpresaRUC;
         this.AV12ESPERA = aP1_ESPERA;
         initialize();
         executePrivate();
         aP0_EmpresaRUC=this.AV10EmpresaRUC;
         aP1_ESPERA=this.AV12ESPERA;
         return AV12ESPERA ;
      }

      /// <summary>
      /// Runs on a separate instance with its own context, seeded from this context's submit
      /// configuration, on a thread-pool thread. The call returns at once, so the values copied
      /// back are the ones set before the work starts.
      /// </summary>
      public void executeSubmit( ref long aP0_EmpresaRUC ,
                                 ref int aP1_ESPERA )
      {
         agentodoscfe objagentodoscfe;
         objagentodoscfe = new agentodoscfe();
         objagentodoscfe.AV10EmpresaRUC = aP0_EmpresaRUC;
         objagentodoscfe.AV12ESPERA = aP1_ESPERA;
         objagentodoscfe.context.SetSubmitInitialConfig(context);
         objagentodoscfe.initialize();
         System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(executePrivateCatch),objagentodoscfe);
         aP0_EmpresaRUC=objagentodoscfe.AV10EmpresaRUC;
         aP1_ESPERA=objagentodoscfe.AV12ESPERA;
      }

      /// <summary>
      /// Thread-pool callback: the instance to run comes in as stateInfo, and exceptions are logged
      /// and printed because nothing else would observe them on that thread.
      /// </summary>
      private void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((agentodoscfe)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "Design", e);
            System.Console.WriteLine(e.ToString());
         }
      }

      void executePrivate( )
      {
         // The check is keyed by this procedure's name. A result above 1 is taken to mean another
         // copy is already running, so this one posts a message and stops; 0 or 1 lets it go on.
         GXt_char2 = "agentodoscfe";
         new verificasiestaenejecucion(context ).execute( ref  GXt_char2, out  AV11estacorriendo) ;
         if ( AV11estacorriendo > 1 )
         {
            GX_msglist.addItem("Esta corriendo ya en memoria");
            cleanup();
            if (true) return;
         }
         System.Console.WriteLine("adentro");
         // AV16GXLvl9 flags whether the RUC lookup found any row.
         AV16GXLvl9 = 0;
         /* Using cursor P005Y2 */
         pr_default.execute(0, new Object[] {AV10EmpresaRUC});
         while ( (pr_default.getStatus(0) != 101) )
         {
            // Cursor 0 returns rows ordered by EmpresaId, and each row overwrites AV9EmpresaId, so
            // the last one wins. For example, if the RUC matches ids 3 and 7, the agent serves
            // company 7.
            A169EmpresaRUC = P005Y2_A169EmpresaRUC[0];
            A1EmpresaId = P005Y2_A1EmpresaId[0];
            AV16GXLvl9 = 1;
            AV9EmpresaId = A1EmpresaId;
            pr_default.readNext(0);
         }
         pr_default.close(0);
         if ( AV16GXLvl9 == 0 )
         {
            // When no configuration row has the RUC, company 1 is used; this includes RUC 0 from a
            // missing argument.
            AV9EmpresaId = 1;
         }
         System.Console.WriteLine( StringUtil.Str( AV9EmpresaId, 18, 0));
         // AV8i is set to 1 and not changed inside the loop, so passes repeat until an exception
         // leaves executePrivate or the process ends.
         AV8i = 1;
         while ( AV8i > 0 )
         {
            /* Using cursor P005Y3 */
            pr_default.execute(1, new Object[] {AV9EmpresaId});
            while ( (pr_default.getStatus(1) != 101) )
            {
               // Cursor 1 selects external invoices (FEFacturaEsExterna = 1) whose state and
               // interface end flag are both '0'. Each row is passed to prcgenerarcfe by company,
               // date and header id.
               A1EmpresaId = P005Y3_A1EmpresaId[0];
               A310FEFacturaEsExterna = P005Y3_A310FEFacturaEsExterna[0];
               n310FEFacturaEsExterna = P005Y3_n310FEFacturaEsExterna[0];
               A103FECabEstadoFactura = P005Y3_A103FECabEstadoFactura[0];
               n103FECabEstadoFactura = P005Y3_n103FECabEstadoFactura[0];
               A344FEFinInterfase = P005Y3_A344FEFinInterfase[0];
               n344FEFinInterfase = P005Y3_n344FEFinInterfase[0];
               A2FEFechaAlta = P005Y3_A2FEFechaAlta[0];
               A3FECabId = P005Y3_A3FECabId[0];
               System.Console.WriteLine("Encontro");
               new prcgenerarcfe(context ).execute(  A1EmpresaId,  A2FEFechaAlta,  A3FECabId) ;
               pr_default.readNext(1);
            }
            pr_default.close(1);
            /* Using cursor P005Y4 */
            pr_default.execute(2, new Object[] {AV9EmpresaId});
            while ( (pr_default.getStatus(2) != 101) )
            {
               // Cursor 2 selects internal invoices (FEFacturaEsExterna = 0) whose interface end
               // flag is '0', regardless of state. The two filters on FEFacturaEsExterna exclude
               // each other, so a row is handled at most once per pass.
               A1EmpresaId = P005Y4_A1EmpresaId[0];
               A310FEFacturaEsExterna = P005Y4_A310FEFacturaEsExterna[0];
               n310FEFacturaEsExterna = P005Y4_n310FEFacturaEsExterna[0];
               A344FEFinInterfase = P005Y4_A344FEFinInterfase[0];
               n344FEFinInterfase = P005Y4_n344FEFinInterfase[0];
               A103FECabEstadoFactura = P005Y4_A103FECabEstadoFactura[0];
               n103FECabEstadoFactura = P005Y4_n103FECabEstadoFactura[0];
               A2FEFechaAlta = P005Y4_A2FEFechaAlta[0];
               A3FECabId = P005Y4_A3FECabId[0];
               System.Console.WriteLine("Encontro2");
               new prcgenerarcfe(context ).execute(  A1EmpresaId,  A2FEFechaAlta,  A3FECabId) ;
               pr_default.readNext(2);
            }
            pr_default.close(2);
            // With a wait of 0, Sleep(0) only yields the thread, and the next pass starts at once.
            System.Threading.Thread.Sleep(AV12ESPERA);
         }
         cleanup();
      }

      public void cleanup( )
      {
         // When the context was created by this instance, its connections are closed before the
         // application exits.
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
      /// Must run before executePrivate, since it creates pr_default. Each cursor gets one-element
      /// arrays that getResults fills for the current row, and the order of the arrays in each
      /// group must match the buffer positions used in getResults.
      /// </summary>
      public override void initialize( )
      {
         GXt_char2 = "";
         scmdbuf = "";
         P005Y2_A169EmpresaRUC = new long[1] ;
         P005Y2_A1EmpresaId = new long[1] ;
         P005Y3_A1EmpresaId = new long[1] ;
         P005Y3_A310FEFacturaEsExterna = new short[1] ;
         P005Y3_n310FEFacturaEsExterna = new bool[] {false} ;
         P005Y3_A103FECabEstadoFactura = new string[] {""} ;
         P005Y3_n103FECabEstadoFactura = new bool[] {false} ;
         P005Y3_A344FEFinInterfase = new string[] {""} ;
         P005Y3_n344FEFinInterfase = new bool[] {false} ;
         P005Y3_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
         P005Y3_A3FECabId = new long[1] ;
         A103FECabEstadoFactura = "";
         A344FEFinInterfase = "";
         A2FEFechaAlta = DateTime.MinValue;
         P005Y4_A1EmpresaId = new long[1] ;
         P005Y4_A310FEFacturaEsExterna = new short[1] ;
         P005Y4_n310FEFacturaEsExterna = new bool[] {false} ;
         P005Y4_A344FEFinInterfase = new string[] {""} ;
         P005Y4_n344FEFinInterfase = new bool[] {false} ;
         P005Y4_A103FECabEstadoFactura = new string[] {""} ;
         P005Y4_n103FECabEstadoFactura = new bool[] {false} ;
         P005Y4_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
         P005Y4_A3FECabId = new long[1] ;
         pr_default = new DataStoreProvider(context, new agentodoscfe__default(),
            new Object[][] {
                new Object[] {
               P005Y2_A169EmpresaRUC, P005Y2_A1EmpresaId
               }
               , new Object[] {
               P005Y3_A1EmpresaId, P005Y3_A310FEFacturaEsExterna, P005Y3_n310FEFacturaEsExterna, P005Y3_A103FECabEstadoFactura, P005Y3_n103FECabEstadoFactura, P005Y3_A344FEFinInterfase, P005Y3_n344FEFinInterfase, P005Y3_A2FEFechaAlta, P005Y3_A3FECabId
               }
               , new Object[] {
               P005Y4_A1EmpresaId, P005Y4_A310FEFacturaEsExterna, P005Y4_n310FEFacturaEsExterna, P005Y4_A344FEFinInterfase, P005Y4_n344FEFinInterfase, P005Y4_A103FECabEstadoFactura, P005Y4_n103FECabEstadoFactura, P005Y4_A2FEFechaAlta, P005Y4_A3FECabId
               }
            }
         );
         context.Gx_err = 0;
      }

      /// <summary>
      /// AV11estacorriendo holds the running-instance count returned by the check in
      /// executePrivate.
      /// </summary>
      private short AV11estacorriendo ;
      private short AV16GXLvl9 ;
      private short AV8i ;
      private short A310FEFacturaEsExterna ;
      private int AV12ESPERA ;
      private long AV10EmpresaRUC ;
      private long A169EmpresaRUC ;
      private long A1EmpresaId ;
      private long AV9EmpresaId ;
      private long A3FECabId ;
      private string GXt_char2 ;
      private string scmdbuf ;
      private string A103FECabEstadoFactura ;
      private string A344FEFinInterfase ;
      private DateTime A2FEFechaAlta ;
      private bool n310FEFacturaEsExterna ;
      private bool n103FECabEstadoFactura ;
      private bool n344FEFinInterfase ;
      private IGxDataStore dsCouldAPP ;
      private IGxDataStore dsDefault ;
      /// <summary>
      /// These two fields are read only by executeUdp.
      /// </summary>
      private long aP0_EmpresaRUC ;
      private int aP1_ESPERA ;
      private IDataStoreProvider pr_default ;
      /// <summary>
      /// One-element fetch buffers per cursor. The n-prefixed flags record whether the matching
      /// column was SQL NULL.
      /// </summary>
      private long[] P005Y2_A169EmpresaRUC ;
      private long[] P005Y2_A1EmpresaId ;
      private long[] P005Y3_A1EmpresaId ;
      private short[] P005Y3_A310FEFacturaEsExterna ;
      private bool[] P005Y3_n310FEFacturaEsExterna ;
      private string[] P005Y3_A103FECabEstadoFactura ;
      private bool[] P005Y3_n103FECabEstadoFactura ;
      private string[] P005Y3_A344FEFinInterfase ;
      private bool[] P005Y3_n344FEFinInterfase ;
      private DateTime[] P005Y3_A2FEFechaAlta ;
      private long[] P005Y3_A3FECabId ;
      private long[] P005Y4_A1EmpresaId ;
      private short[] P005Y4_A310FEFacturaEsExterna ;
      private bool[] P005Y4_n310FEFacturaEsExterna ;
      private string[] P005Y4_A344FEFinInterfase ;
      private bool[] P005Y4_n344FEFinInterfase ;
      private string[] P005Y4_A103FECabEstadoFactura ;
      private bool[] P005Y4_n103FECabEstadoFactura ;
      private DateTime[] P005Y4_A2FEFechaAlta ;
      private long[] P005Y4_A3FECabId ;
   }

   public class agentodoscfe__default : DataStoreHelperBase, IDataStoreHelper
   {
      /// <summary>
      /// Cursor order here fixes the indexes 0, 1 and 2 that executePrivate passes to execute,
      /// readNext and close.
      /// </summary>
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[]{
          new ForEachCursor(def[0])
         ,new ForEachCursor(def[1])
         ,new ForEachCursor(def[2])
        };
      }

      /// <summary>
      /// Shared by all instances and built on the first call to cursorDefinitions.
      /// </summary>
      private static CursorDef[] def;

      private void cursorDefinitions( )
      {
         if ( def == null )
         {
            Object[] prmP005Y2;
            prmP005Y2 = new Object[] {
            new ParDef("AV10EmpresaRUC",GXType.Int64,10,0)
            };
            Object[] prmP005Y3;
            prmP005Y3 = new Object[] {
            new ParDef("AV9EmpresaId",GXType.Int64,10,0)
            };
            Object[] prmP005Y4;
            prmP005Y4 = new Object[] {
            new ParDef("AV9EmpresaId",GXType.Int64,10,0)
            };
            def= new CursorDef[] {
                new CursorDef("P005Y2", "SELECT EmpresaRUC, EmpresaId FROM EmpresasConfiguracionCFE WHERE EmpresaRUC = :AV10EmpresaRUC ORDER BY EmpresaRUC, EmpresaId ",true, GxErrorMask.GX_NOMASK, false, this,prmP005Y2,1,0,false,true )
               ,new CursorDef("P005Y3", "SELECT T1.EmpresaId, T1.FEFacturaEsExterna, T1.FECabEstadoFactura, T1.FEFinInterfase, T1.FEFechaAlta, T1.FECabId FROM FECab T1 WHERE (T1.EmpresaId = :AV9EmpresaId) AND (T1.FEFacturaEsExterna = 1) AND (T1.FECabEstadoFactura = '0') AND (T1.FEFinInterfase = '0') ORDER BY T1.EmpresaId, T1.FEFacturaEsExterna, T1.FECabEstadoFactura, T1.FEFinInterfase ",true, GxErrorMask.GX_NOMASK, false, this,prmP005Y3,100,0,true,false )
               ,new CursorDef("P005Y4", "SELECT T1.EmpresaId, T1.FEFacturaEsExterna, T1.FEFinInterfase, T1.FECabEstadoFactura, T1.FEFechaAlta, T1.FECabId FROM FECab T1 WHERE (T1.EmpresaId = :AV9EmpresaId) AND (T1.FEFacturaEsExterna = 0) AND (T1.FEFinInterfase = '0') ORDER BY T1.EmpresaId, T1.FEFacturaEsExterna, T1.FEFinInterfase ",true, GxErrorMask.GX_NOMASK, false, this,prmP005Y4,100,0,true,false )
            };
         }
      }

      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         // Column indexes are 1-based positions in each SELECT. Cursor 2 selects FEFinInterfase
         // before FECabEstadoFactura, the reverse of cursor 1, so buffers 3 and 5 hold different
         // columns for the two cursors, matching the order set in initialize.
         switch ( cursor )
         {
               case 0 :
                  ((long[]) buf[0])[0] = rslt.getLong(1);
                  ((long[]) buf[1])[0] = rslt.getLong(2);
                  return;
               case 1 :
                  ((long[]) buf[0])[0] = rslt.getLong(1);
                  ((short[]) buf[1])[0] = rslt.getShort(2) ;
                  ((bool[]) buf[2])[0] = rslt.wasNull(2);
                  ((string[]) buf[3])[0] = rslt.getString(3, 1) ;
                  ((bool[]) buf[4])[0] = rslt.wasNull(3);
                  ((string[]) buf[5])[0] = rslt.getString(4, 1) ;
                  ((bool[]) buf[6])[0] = rslt.wasNull(4);
                  ((DateTime[]) buf[7])[0] = rslt.getGXDate(5);
                  ((long[]) buf[8])[0] = rslt.getLong(6);
                  return;
               case 2 :
                  ((long[]) buf[0])[0] = rslt.getLong(1);
                  ((short[]) buf[1])[0] = rslt.getShort(2) ;
                  ((bool[]) buf[2])[0] = rslt.wasNull(2);
                  ((string[]) buf[3])[0] = rslt.getString(3, 1) ;
                  ((bool[]) buf[4])[0] = rslt.wasNull(3);
                  ((string[]) buf[5])[0] = rslt.getString(4, 1) ;
                  ((bool[]) buf[6])[0] = rslt.wasNull(4);
                  ((DateTime[]) buf[7])[0] = rslt.getGXDate(5);
                  ((long[]) buf[8])[0] = rslt.getLong(6);
                  return;
         }
      }

   }
}
