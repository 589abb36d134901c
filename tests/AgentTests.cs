/*
 * Checks the built agent and its procedures against a live PostgreSQL database. Most tests start
 * the agentodoscfe executable with a working directory in a temporary folder, then watch its
 * standard output, the FECab flags and the XML files it writes. Other tests call prcgenerarcfe,
 * verificasiestaenejecucion and agentodoscfe in-process. Every test first resets its own company
 * with Company, then polls with Until for work that happens asynchronously. Tests run one at a
 * time because they share the database, the working folder and the process name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Data.NTier;
using GeneXus.Programs;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Needs the database of db/start.sh. Each test works on its own company, 90xx with RUC 90xx001.
public class AgentTests
{
   /// <summary>
   /// Created once and shared by every Run, so all files the agent writes land here.
   /// </summary>
   static readonly string Dir = Directory.CreateTempSubdirectory().FullName;

   /// <summary>
   /// Each call opens its own connection. The values bind in order to $1, $2 and so on, and the
   /// result is the first column of the first row, or null if there are no rows.
   /// </summary>
   static object Sql( string sql, params object[] values )
   {
      using var connection = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=cfe;Username=postgres");
      connection.Open();
      using var command = new NpgsqlCommand(sql, connection);
      foreach (object value in values)
         command.Parameters.Add(new NpgsqlParameter { Value = value });
      return command.ExecuteScalar();
   }

   // Documents 1 (external, pending), 2 (internal, pending) and 3 (external in state '1', not pending).
   static void Company( long id )
   {
      // Removing earlier rows lets each test start from the same three documents.
      Sql("DELETE FROM FECab WHERE EmpresaId = $1", id);
      Sql("DELETE FROM EmpresasConfiguracionCFE WHERE EmpresaId = $1", id);
      // The RUC is derived from the company id: 9001 gives 9001 * 1000 + 1 = 9001001, which is the
      // argument the tests pass to the agent.
      Sql("INSERT INTO EmpresasConfiguracionCFE VALUES ($1, $2)", id, id * 1000 + 1);
      Sql("INSERT INTO FECab VALUES ($1, '2026-12-01', 1, 1, '0', '0'), ($1, '2026-12-01', 2, 0, '5', '0'), ($1, '2026-12-01', 3, 1, '1', '0')", id);
   }

   static string Fin( long id, long cab ) => (string)Sql("SELECT FEFinInterfase FROM FECab WHERE EmpresaId = $1 AND FECabId = $2", id, cab);

   /// <summary>
   /// Polls up to 300 times at 100 ms intervals (about 30 s), then checks once more, so the result
   /// reflects the final state rather than the loop count.
   /// </summary>
   static bool Until( Func<bool> done )
   {
      for (int i = 0; i < 300 && !done(); i++)
         Thread.Sleep(100);
      return done();
   }

   // The built program, started as its users start it, in the folder Dir.
   sealed class Run : IDisposable
   {
      public readonly Process Process;
      private readonly List<string> lines = new List<string>();

      public Run( params string[] args )
      {
         var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "agentodoscfe"), args) { WorkingDirectory = Dir, RedirectStandardOutput = true };
         Process = Process.Start(start);
         // Output events arrive on another thread, hence the lock. A null Data marks the end of
         // the stream.
         Process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
         Process.BeginOutputReadLine();
      }

      public string[] Output { get { lock (lines) return lines.ToArray(); } }

      public int Exit( )
      {
         // The bounded wait fails the test after 30 s. The parameterless call that follows waits
         // until the redirected output has been fully read, so Output is complete.
         Assert.True(Process.WaitForExit(30000));
         Process.WaitForExit();
         return Process.ExitCode;
      }

      public void Dispose( )
      {
         // The agent keeps running until killed, so this stops it before the next test starts a
         // copy of its own.
         if (!Process.HasExited)
            Process.Kill();
         Process.WaitForExit();
      }
   }

   [Fact]
   public void Agent_generates_the_pending_documents_of_its_company_once()
   {
      Company(9001);
      using (var run = new Run("9001001", "100"))
      {
         Assert.True(Until(() => Fin(9001, 1) == "1" && Fin(9001, 2) == "1"));
         // The extra second allows another pass of the agent. The exact four-line output then
         // shows that documents 1 and 2 were not reported again.
         Thread.Sleep(1000);
         Assert.Equal(new[] { "adentro", "9001".PadLeft(18), "Encontro", "Encontro2" }, run.Output);
      }
      Assert.Equal("0", Fin(9001, 3));
      Assert.Equal("1", XDocument.Load(Path.Combine(Dir, "CFE-9001-20261201-1.xml")).Root.Element("FECabId").Value);
      Assert.True(File.Exists(Path.Combine(Dir, "CFE-9001-20261201-2.xml")));
      Assert.False(File.Exists(Path.Combine(Dir, "CFE-9001-20261201-3.xml")));
   }

   [Fact]
   public void Agent_falls_back_to_company_1_for_an_unknown_RUC()
   {
      // The RUC matches no company, so only the first two lines are checked, because company 1's
      // documents are whatever the database holds.
      using (var run = new Run("424242424242", "100"))
      {
         Assert.True(Until(() => run.Output.Length >= 2));
         Assert.Equal(new[] { "adentro", "1".PadLeft(18) }, run.Output.Take(2));
      }
   }

   [Fact]
   public void Agent_exits_with_code_1_on_an_exception()
   {
      string config = Path.Combine(Dir, "nodb.config");
      // Nothing listens on port 1, so the agent's first database access fails.
      File.WriteAllText(config, "<configuration><connectionStrings><add name=\"Default\" connectionString=\"Host=127.0.0.1;Port=1;Database=cfe;Username=postgres\" /></connectionStrings></configuration>");
      Company(9003);
      using (var run = new Run("\\config:" + config, "9003001", "100"))
      {
         Assert.Equal(1, run.Exit());
         Assert.Contains(run.Output, line => line.Contains("NpgsqlException"));
      }
      // A negative wait makes the run end with exit code 1.
      using (var run = new Run("9003001", "-5"))
      {
         Assert.Equal(1, run.Exit());
         Assert.Contains(run.Output, line => line.Contains("ArgumentOutOfRangeException"));
      }
   }

   [Fact]
   public void A_second_copy_refuses_to_run()
   {
      Company(9002);
      using (var first = new Run("9002001", "100"))
      {
         Assert.True(Until(() => first.Output.Contains("adentro")));
         // This runs while the first copy has already printed "adentro". The second copy must
         // print only its message and exit with 0.
         using (var second = new Run("9002001", "100"))
         {
            Assert.Equal(0, second.Exit());
            Assert.Equal(new[] { "Esta corriendo ya en memoria" }, second.Output);
         }
      }
   }

   [Fact]
   public void verificasiestaenejecucion_counts_the_processes_of_exactly_that_name()
   {
      Company(9004);
      using (var run = new Run("9004001", "100"))
      {
         Assert.True(Until(() => run.Output.Contains("adentro")));
         string name = "agentodoscfe";
         new verificasiestaenejecucion().execute(ref name, out short count);
         Assert.Equal(1, count);
         string prefix = "agentodos";
         // With the shorter prefix the count is 0, so only processes with exactly the given name
         // are counted.
         Assert.Equal(0, new verificasiestaenejecucion().executeUdp(ref prefix));
      }
   }

   [Fact]
   public void prcgenerarcfe_generates_the_CFE_of_that_key_only()
   {
      Company(9005);
      // prcgenerarcfe writes relative to the test process's own working directory, not Dir, so the
      // stale file is removed there.
      File.Delete("CFE-9005-20261201-3.xml");
      var context = new GxContext();
      // The data stores must be loaded before the constructor, which looks up "Default".
      DataStoreUtil.LoadDataStores(context);
      new prcgenerarcfe(context).execute(9005, new DateTime(2026, 12, 1), 3);
      // No row has the date 2026-12-02, so this call writes no file and leaves document 1 at "0".
      new prcgenerarcfe(context).execute(9005, new DateTime(2026, 12, 2), 1);
      // The elements are compared in write order. The last one is "0" because the file records the
      // flag as it was before the update.
      Assert.Equal(new[] { "9005", "2026-12-01", "3", "1", "1", "0" }, XDocument.Load("CFE-9005-20261201-3.xml").Root.Elements().Select(e => e.Value));
      Assert.Equal("1", Fin(9005, 3));
      Assert.Equal("0", Fin(9005, 1));
      Assert.False(File.Exists("CFE-9005-20261202-1.xml"));
   }

   [Fact]
   public void executeSubmit_hands_back_its_arguments_and_runs_in_the_background()
   {
      Company(9006);
      long ruc = 9006001;
      int espera = 100;
      // The arguments come back unchanged while the agent keeps working in the background, which
      // the Until below waits for.
      new agentodoscfe().executeSubmit(ref ruc, ref espera);
      Assert.Equal(9006001, ruc);
      Assert.Equal(100, espera);
      string name = "agentodoscfe";
      new verificasiestaenejecucion().executeSubmit(ref name, out short count);
      Assert.Equal("agentodoscfe", name);
      Assert.True(Until(() => Fin(9006, 1) == "1" && Fin(9006, 2) == "1"));
   }
}
