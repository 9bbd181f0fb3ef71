/*
 * Reads and writes the shop database's staff table through a new MainDbContext for each call, so
 * each method works on whatever database DbManager.DbName names when it runs. The write methods
 * report success when SaveChanges affects at least one row.
 */
using System.Collections.Generic;
using System.Linq;
using Point.DataContext;
using Point.IDAL;
using Point.Model;

namespace Point.DAL
{
    public class PointDAL : IPointDAL
    {
        // Level "0" sees every staff member, any other login only itself. Name (contains), level
        // and store filter when given; each row carries its store's name.
        public List<Code_Sawon> Sawon_List(string name, string level, bool isLevel0, int loggedInSawonNo, int conr)
        {
            using var db = new MainDbContext();
            var rows = db.Code_Sawon.Where(s => isLevel0 || s.Sawon_No == loggedInSawonNo);
            if (!string.IsNullOrEmpty(name)) rows = rows.Where(s => s.Sawon_Name.Contains(name));
            if (!string.IsNullOrEmpty(level)) rows = rows.Where(s => s.Sawon_Level == level);
            // A store of 0 applies no store filter.
            if (conr != 0) rows = rows.Where(s => s.Sawon_Conr == conr);
            // Store names are loaded once into a dictionary rather than joined. A staff row whose
            // store code has no Code_Conr entry gets a null Sawon_ConrName.
            var stores = db.Code_Conr.ToDictionary(c => c.Conr_Code, c => c.Conr_Name);
            var list = rows.OrderBy(s => s.Sawon_No).ToList();
            foreach (var s in list)
                s.Sawon_ConrName = stores.GetValueOrDefault(s.Sawon_Conr);
            return list;
        }

        public bool Add_Sawon(Code_Sawon sawon)
        {
            using var db = new MainDbContext();
            db.Code_Sawon.Add(sawon);
            return db.SaveChanges() > 0;
        }

        public bool Modify_Sawon(Code_Sawon sawon)
        {
            using var db = new MainDbContext();
            db.Code_Sawon.Update(sawon);
            return db.SaveChanges() > 0;
        }

        public bool Delete_Sawon(int sawonNo)
        {
            using var db = new MainDbContext();
            // Find looks the row up by its Sawon_No key. An unknown number returns false before
            // any write.
            var sawon = db.Code_Sawon.Find(sawonNo);
            if (sawon == null) return false;
            db.Code_Sawon.Remove(sawon);
            return db.SaveChanges() > 0;
        }
    }
}
