/*
 * Calls stored procedures through MySqlConnector, each on a fresh connection that lives for one
 * command. Both public methods build the command through createCommand, which opens the connection
 * and binds every Hashtable entry as a named parameter.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace BribeNia
{
    public class DAL
    {
        /// <summary>
        /// Read for each new instance; if no BribeNia entry is configured, construction throws.
        /// </summary>
        string connectionString = ConfigurationManager.ConnectionStrings["BribeNia"].ConnectionString;

        public int execute_sprc_with_return(string sprcName, Hashtable parameters)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = createCommand(connection, sprcName, parameters))
            {
                // A null scalar, as from no rows, converts to 0; DBNull or a non-numeric value
                // throws.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public void execute_sprc(string sprcName, Hashtable parameters)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = createCommand(connection, sprcName, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        MySqlCommand createCommand(MySqlConnection connection, string sprcName, Hashtable parameters)
        {
            connection.Open();
            MySqlCommand command = new MySqlCommand(sprcName, connection);
            command.CommandType = CommandType.StoredProcedure;
            // Keys must be strings or the cast throws; an empty table adds no parameters.
            foreach (DictionaryEntry parameter in parameters)
                command.Parameters.AddWithValue((string)parameter.Key, parameter.Value);
            return command;
        }
    }
}
