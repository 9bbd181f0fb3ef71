/*
 * Declares the staff list, add, modify and delete operations that PointDAL implements and PointBLL
 * calls through.
 */
using System.Collections.Generic;
using Point.Model;

namespace Point.IDAL
{
    public interface IPointDAL
    {
        List<Code_Sawon> Sawon_List(string name, string level, bool isLevel0, int loggedInSawonNo, int conr);
        bool Add_Sawon(Code_Sawon sawon);
        bool Modify_Sawon(Code_Sawon sawon);
        bool Delete_Sawon(int sawonNo);
    }
}
