/*
 * Saves a blood sugar screening for the client and encounter fixed at construction, either as a
 * measured value or as a skipped test with a reason remark.
 */
using zendavex.DataAccess;

namespace zendavex.Business
{
    public class BSReadingManager
    {
        private int _clientId;
        private int _encounterId;

        public BSReadingManager(int clientId, int encounterId)
        {
            _clientId = clientId;
            _encounterId = encounterId;
        }
        public bool SaveNoBloodSugarScreening(bool noKit, bool clientDeclined)
        {
            string remarks = string.Empty;
            if (noKit)
                remarks = "NO KIT";
            else if (clientDeclined)
                remarks = "CLIENT DECLINED";
            // If both flags are true, noKit wins and the remark is "NO KIT". If both are false,
            // nothing is saved and the method returns false.
            if (!noKit && !clientDeclined)
                return false;

            DatabaseHelper dbHelper = new DatabaseHelper();

            return dbHelper.SaveNoBloodSugarTest(_clientId, _encounterId, remarks);
        }

        public bool SaveBloodSugarScreening(int hoursLastMeal, float mmol)
        {
            
            DatabaseHelper dbHelper = new DatabaseHelper();
            return dbHelper.SaveBloodSugarTest(_clientId,_encounterId, hoursLastMeal,mmol);
        }

     
    }
}
