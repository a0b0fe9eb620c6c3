/*
 * Keeps the blood pressure reading given at construction and saves it through a new
 * DatabaseHelper, returning the PersonBPReading that the helper passes back.
 */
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
            DatabaseHelper dbHelper = new DatabaseHelper();
            return dbHelper.SaveBPReading(_personBPReading);
        }
    }
}
