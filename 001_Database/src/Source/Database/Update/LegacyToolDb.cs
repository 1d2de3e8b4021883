namespace ToolControl.Database.Update
{
   using System.Data;
   using System.Data.Common;
   using ToolControlSystem.Wcf;

   /// <summary>
   ///    Database for legacy tools
   /// </summary>
   public class LegacyToolDb
   {
      /// <summary>
      /// The connection is supplied and owned by the caller; this class never opens or closes it.
      /// </summary>
      private readonly DbConnection mDbConnection;

      /// <summary>
      /// Initializes a new instance of the <see cref="LegacyToolDb"/> class.
      /// </summary>
      /// <param name="dbConnection">The database connection</param>
      public LegacyToolDb(DbConnection dbConnection)
      {
         this.mDbConnection = dbConnection;
      }

      /// <summary>
      ///    Adds a legacy tool to the database
      /// </summary>
      /// <param name="tool">Tool to add</param>
      public void Add(WcfLegacyTool tool)
      {
         using (var command = DalFactory.GetDbCommand(
              @"INSERT INTO LegacyTools
            (
                LegacyID,
                SerialNumber,
                ToolID
            )
            VALUES
            (
                @legacyId,
                @serialNumber,
                @toolId
            )", this.mDbConnection))
         {
            command.Parameters.Add(DalFactory.GetDbParameter("@legacyId", SqlDbType.Int, tool.LegacyId));
            command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, tool.SerialNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, tool.ToolId));

            // The INSERT has no OUTPUT clause, so ExecuteScalar returns null and its result is
            // ignored. The call only runs the insert.
            command.ExecuteScalar();
         }
      }
   }
}
