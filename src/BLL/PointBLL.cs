/*
 * Passes each staff call straight to the IPointDAL given to the constructor, adding no checks or
 * logic, so the DAL's filtering and its true or false results reach the caller unchanged.
 */
using System.Collections.Generic;
using Point.IDAL;
using Point.Model;

namespace Point.BLL
{
    public class PointBLL
    {
        private readonly IPointDAL _dal;

        public PointBLL(IPointDAL dal)
        {
            _dal = dal;
        }

        public List<Code_Sawon> Sawon_List(string name, string level, bool isLevel0, int loggedInSawonNo, int conr)
            => _dal.Sawon_List(name, level, isLevel0, loggedInSawonNo, conr);

        public bool Add_Sawon(Code_Sawon sawon) => _dal.Add_Sawon(sawon);

        public bool Modify_Sawon(Code_Sawon sawon) => _dal.Modify_Sawon(sawon);

        public bool Delete_Sawon(int sawonNo) => _dal.Delete_Sawon(sawonNo);
    }
}
