using zendavex.DataAccess;
using zendavex.Models;

namespace zendavex.Business
{
    public class BPReadingManager
    {
        private PersonBPReading _personBPReading;

        public BPReadingManager(PersonBPReading personBPReading)
        {
            _personBPReading = personBPReading;
        }


        public PersonBPReading SaveBPReading()
        {
            DatabaseHelper _dbHelper = new DatabaseHelper();
            return _dbHelper.SaveBPReading(_personBPReading);
        }
    }
}
