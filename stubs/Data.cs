// Stand-in for the runtime's data layer that no registry serves: data stores read from the config
// file, and cursors that run their SQL on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data;
using Npgsql;
using NpgsqlTypes;

namespace GeneXus.Data
{
   public interface IGxDataStore
   {
   }

   public enum GXType
   {
      Int64 = NpgsqlDbType.Bigint,
      Char = NpgsqlDbType.Char,
      Date = NpgsqlDbType.Date
   }

   internal class GxDataStore : IGxDataStore
   {
      internal readonly string ConnectionString;
      private NpgsqlConnection connection;

      internal GxDataStore( string connectionString )
      {
         ConnectionString = connectionString;
      }

      internal NpgsqlConnection Connection
      {
         get
         {
            if (connection == null)
            {
               connection = new NpgsqlConnection(ConnectionString);
               connection.Open();
            }
            return connection;
         }
      }

      internal void Close( )
      {
         connection?.Dispose();
         connection = null;
      }
   }
}

namespace GeneXus.Data.NTier
{
   public static class DataStoreUtil
   {
      // Reads every <connectionStrings><add name=".." connectionString=".."/> of the config file.
      public static void LoadDataStores( IGxContext context )
      {
         string file = Config.ConfigFileName ?? typeof(DataStoreUtil).Assembly.Location + ".config";
         foreach (XElement add in XDocument.Load(file).Root.Elements("connectionStrings").Elements("add"))
            ((GxContext)context).DataStores[(string)add.Attribute("name")] = new GxDataStore((string)add.Attribute("connectionString"));
      }
   }

   public enum GxErrorMask
   {
      GX_NOMASK
   }

   public class ParDef
   {
      internal readonly string Name;
      internal readonly GXType Type;

      public ParDef( string name, GXType type, int length, int decimals )
      {
         Name = name;
         Type = type;
      }
   }

   public class CursorDef
   {
      internal readonly string Stmt;
      internal readonly Object[] Parms;

      public CursorDef( string name, string stmt, bool current, GxErrorMask nmask, bool hold, IDataStoreHelper parent, Object[] parmBinds, int blockSize, int cachingCategory, bool hasNested, bool isForFirst ) : this(name, stmt, nmask, parmBinds)
      {
      }

      public CursorDef( string name, string stmt, GxErrorMask nmask, Object[] parmBinds )
      {
         Stmt = stmt;
         Parms = parmBinds;
      }
   }

   public interface IFieldGetter
   {
      long getLong( int id );
      short getShort( int id );
      string getString( int id, int size );
      DateTime getGXDate( int id );
      bool wasNull( int id );
   }

   public interface ICursor
   {
      short execute( NpgsqlConnection connection, Object[] parms );
      short readNext( );
      void close( );
   }

   // Holds the rows of its last execute, so that the connection is free for other commands while they are read.
   public abstract class Cursor : ICursor, IFieldGetter
   {
      protected readonly CursorDef def;
      protected readonly List<Object[]> rows = new List<Object[]>();
      private int pos;

      protected Cursor( CursorDef def )
      {
         this.def = def;
      }

      protected NpgsqlCommand command( NpgsqlConnection connection, Object[] parms )
      {
         NpgsqlCommand cmd = new NpgsqlCommand(def.Stmt, connection);
         for (int i = 0; i < def.Parms.Length; i++)
         {
            ParDef par = (ParDef)def.Parms[i];
            cmd.Parameters.Add(new NpgsqlParameter(par.Name, (NpgsqlDbType)par.Type) { Value = parms[i] });
         }
         rows.Clear();
         pos = 0;
         return cmd;
      }

      public abstract short execute( NpgsqlConnection connection, Object[] parms );

      public short readNext( )
      {
         pos++;
         return (short)(pos < rows.Count ? 0 : 101);
      }

      public void close( )
      {
         rows.Clear();
      }

      public long getLong( int id ) => wasNull(id) ? 0 : Convert.ToInt64(rows[pos][id - 1]);
      public short getShort( int id ) => wasNull(id) ? (short)0 : Convert.ToInt16(rows[pos][id - 1]);
      public string getString( int id, int size ) => wasNull(id) ? "" : Convert.ToString(rows[pos][id - 1]);
      public DateTime getGXDate( int id ) => wasNull(id) ? DateTime.MinValue : ((DateOnly)rows[pos][id - 1]).ToDateTime(TimeOnly.MinValue);
      public bool wasNull( int id ) => rows[pos][id - 1] is DBNull;
   }

   public class ForEachCursor : Cursor
   {
      public ForEachCursor( CursorDef def ) : base(def)
      {
      }

      public override short execute( NpgsqlConnection connection, Object[] parms )
      {
         using (NpgsqlCommand cmd = command(connection, parms))
         using (NpgsqlDataReader reader = cmd.ExecuteReader())
         {
            while (reader.Read())
            {
               Object[] row = new Object[reader.FieldCount];
               reader.GetValues(row);
               rows.Add(row);
            }
         }
         return (short)(rows.Count > 0 ? 0 : 101);
      }
   }

   public class UpdateCursor : Cursor
   {
      public UpdateCursor( CursorDef def ) : base(def)
      {
      }

      public override short execute( NpgsqlConnection connection, Object[] parms )
      {
         using (NpgsqlCommand cmd = command(connection, parms))
            cmd.ExecuteNonQuery();
         return 0;
      }
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors( );
      void getResults( int cursor, IFieldGetter rslt, Object[] buf );
   }

   public abstract class DataStoreHelperBase
   {
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor, Object[] parms );
      short getStatus( int cursor );
      void readNext( int cursor );
      void close( int cursor );
   }

   // Runs the helper's cursors on the Default data store and fills the buffers of cursor i with its current row.
   public class DataStoreProvider : IDataStoreProvider
   {
      private readonly IGxContext context;
      private readonly IDataStoreHelper helper;
      private readonly ICursor[] cursors;
      private readonly Object[][] buffers;
      private readonly short[] status;

      public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
      {
         this.context = context;
         this.helper = helper;
         this.buffers = buffers;
         cursors = helper.getCursors();
         status = new short[cursors.Length];
      }

      public void execute( int cursor, Object[] parms )
      {
         status[cursor] = cursors[cursor].execute(((GxDataStore)context.GetDataStore("Default")).Connection, parms);
         fetch(cursor);
      }

      public short getStatus( int cursor ) => status[cursor];

      public void readNext( int cursor )
      {
         status[cursor] = cursors[cursor].readNext();
         fetch(cursor);
      }

      public void close( int cursor )
      {
         cursors[cursor].close();
      }

      private void fetch( int cursor )
      {
         if (status[cursor] == 0)
            helper.getResults(cursor, (IFieldGetter)cursors[cursor], buffers[cursor]);
      }
   }
}
