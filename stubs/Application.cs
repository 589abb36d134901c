// Stand-in for the application runtime that no registry serves: the context, the configuration,
// the procedure base class and the utilities that the programs call, and nothing more.
using System;
using System.Collections.Generic;
using System.Globalization;
using GeneXus.Application;
using GeneXus.Data;

namespace GeneXus.Configuration
{
   public static class Config
   {
      // Set by the "\config:<file>" argument; null means the program's own config file.
      public static string ConfigFileName;
   }
}

namespace GeneXus.Application
{
   public interface IGxContext
   {
      short Gx_err { get; set; }
      void SetDefaultTheme( string theme );
      IGxDataStore GetDataStore( string id );
      void SetSubmitInitialConfig( IGxContext context );
      void CloseConnections( );
   }

   public class GxContext : IGxContext
   {
      internal readonly Dictionary<string, GxDataStore> DataStores = new Dictionary<string, GxDataStore>();

      public short Gx_err { get; set; }

      // Themes style web pages; a command-line run shows none.
      public void SetDefaultTheme( string theme )
      {
      }

      public IGxDataStore GetDataStore( string id )
      {
         return DataStores.TryGetValue(id, out GxDataStore ds) ? ds : null;
      }

      // A submitted run works on another thread, so it gets its own connections to the caller's data stores.
      public void SetSubmitInitialConfig( IGxContext context )
      {
         foreach (KeyValuePair<string, GxDataStore> ds in ((GxContext)context).DataStores)
            DataStores[ds.Key] = new GxDataStore(ds.Value.ConnectionString);
      }

      public void CloseConnections( )
      {
         foreach (GxDataStore ds in DataStores.Values)
            ds.Close();
      }
   }
}

namespace GeneXus.Procedure
{
   public abstract class GXProcedure
   {
      protected IGxContext context;
      protected bool IsMain;
      protected GeneXus.Utils.MessageList GX_msglist = new GeneXus.Utils.MessageList();

      public abstract void initialize( );

      // cleanup has already closed what the run opened; a command-line run ends when Main returns.
      protected void exitApplication( )
      {
      }
   }
}

namespace GeneXus.Utils
{
   public class MessageList
   {
      public void addItem( string message )
      {
         Console.WriteLine(message);
      }
   }

   public static class NumberUtil
   {
      public static decimal Val( string text, string decimalSeparator )
      {
         return decimal.TryParse(text.Trim().Replace(decimalSeparator, "."), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value) ? value : 0;
      }
   }

   public static class StringUtil
   {
      public static string Str( decimal value, int length, int decimals )
      {
         return Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture).PadLeft(length);
      }
   }

   public static class GXUtil
   {
      // There is no event log here: the entry goes to standard error.
      public static void SaveToEventLog( string source, Exception e )
      {
         Console.Error.WriteLine(source + ": " + e);
      }
   }
}

namespace GeneXus.Cryptography { }
namespace GeneXus.Cache { }
namespace GeneXus.Data.NTier.ADO { }
namespace GeneXus.Messaging { }
namespace GeneXus.Messaging.Common { }
namespace GeneXus.Metadata { }
namespace GeneXus.Services { }
