/*
 * Counts the running operating-system processes whose name equals a given program name and hands
 * the count back as a short. execute and executeUdp store the name, reset the counter, call
 * initialize and then executePrivate on the same instance. executeSubmit instead fills a new
 * instance and queues its executePrivate on the thread pool. executePrivate ends by calling
 * cleanup, so each run releases its own resources.
 */
using System;
using System.Diagnostics;
using GeneXus.Cryptography;
using System.Security;
using GeneXus.Application;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using GeneXus.Utils;
namespace GeneXus.Programs {
	public class verificasiestaenejecucion : GXProcedure
	{
		public verificasiestaenejecucion( )
		{
			// This constructor creates its own context, so IsMain is true and cleanup later closes
			// that context's connections.
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		public verificasiestaenejecucion( IGxContext context )
		{
			this.context = context;
			IsMain = false;
		}

		public void release( )
		{
		}

		public void execute( ref string aP0_NombrePgm ,
							 out short aP1_corriendo )
		{
			this.AV9NombrePgm = aP0_NombrePgm;
			this.AV8corriendo = 0 ;
			initialize();
			executePrivate();
			aP0_NombrePgm=this.AV9NombrePgm;
			aP1_corriendo=this.AV8corriendo;
		}

		public short executeUdp( ref string aP0_NombrePgm )
		{
			this.AV9NombrePgm = aP0_NombrePgm;
			this.AV8corriendo = 0 ;
			initialize();
			executePrivate();
			aP0_NombrePgm=this.AV9NombrePgm;
			aP1_corriendo=this.AV8corriendo;
			return AV8corriendo ;
		}

		public void executeSubmit( ref string aP0_NombrePgm ,
								   out short aP1_corriendo )
		{
			verificasiestaenejecucion objverificasiestaenejecucion;
			objverificasiestaenejecucion = new verificasiestaenejecucion();
			objverificasiestaenejecucion.AV9NombrePgm = aP0_NombrePgm;
			objverificasiestaenejecucion.AV8corriendo = 0 ;
			objverificasiestaenejecucion.context.SetSubmitInitialConfig(context);
			objverificasiestaenejecucion.initialize();
			// The count runs asynchronously, so the out values assigned below are set before the
			// queued run has finished.
			System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( executePrivateCatch ),objverificasiestaenejecucion);
			aP0_NombrePgm=objverificasiestaenejecucion.AV9NombrePgm;
			aP1_corriendo=this.AV8corriendo;
		}

		private void executePrivateCatch( object stateInfo )
		{
			try
			{
				((verificasiestaenejecucion)stateInfo).executePrivate();
			}
			catch ( Exception e )
			{
				// The error is logged under "Design" before being rethrown.
				GXUtil.SaveToEventLog( "Design", e);
				throw e ;
			}
		}

		void executePrivate( )
		{
			var processes = Process.GetProcesses();
			AV8corriendo = 0;
			foreach (var process in processes)
			{
				// The match is exact and case-sensitive against ProcessName, which has no file
				// extension; two running "notepad" processes with name "notepad" give 2.
				if (process.ProcessName==AV9NombrePgm) AV8corriendo = (short)(AV8corriendo+1);
			}
			cleanup();
		}

		public  void cleanup( )
		{
			this.CloseOpenCursors();
			// An instance given a context by its caller does not own that context, so it leaves
			// the connections open.
			if ( IsMain )
			{
				context.CloseConnections();
			}
			exitApplication();
		}

		protected void CloseOpenCursors( )
		{
		}

		public override void initialize( )
		{
			context.Gx_err = 0;
		}

		private short AV8corriendo ;
		private string AV9NombrePgm ;
		private string aP0_NombrePgm ;
		private short aP1_corriendo ;
	}

}
