/*
 * Represents one vacation record and also serves as a lookup helper over lists of such records.
 * GetVacations reads an employee's rows from the database and builds one Vacations per row.
 * IsOnVacationForDate checks a date against a list or a single record. The lookup methods use only
 * _logic from the instance they are called on, so any instance built with a Logic can serve as the
 * helper.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace time.track.logic {
    public class Vacations {
        private DateTime _startDate;
        private DateTime _endDate;
        private int _numberDays;
        private string _observations;
        private bool _approved;
        private string _idEmployee;
        private string _idVacations;
        private readonly Logic _logic;

        public bool Approved => _approved;
        public DateTime EndDate => _endDate;

        public string IdEmployee {
            get => _idEmployee;
            set => _idEmployee = value;
        }

        public string IdVacations => _idVacations;
        public int NumberDays => _numberDays;
        public string Observations => _observations;
        public DateTime StartDate => _startDate;

        public Vacations(Logic logic) {
            _logic = logic;
            InitialiseClassVariables();
        }

        /// <summary>
        /// Sets every field directly, so it does not need InitialiseClassVariables.
        /// </summary>
        public Vacations(Logic logic, string idVacations, string idEmployee, DateTime startDate, DateTime endDate, int numberDays,
            string observations, bool aproved) {
            _logic = logic;

            _idVacations = idVacations;
            _idEmployee = idEmployee;
            _startDate = startDate;
            _endDate = endDate;
            _numberDays = numberDays;
            _observations = observations;
            _approved = aproved;
        }

        /// <summary>
        /// Scans the list in order and stops at the first record whose range holds the date, with
        /// both bounds inclusive. The out colours start from the parameter values. When all is
        /// true, fixed colours replace them, one pair for approved records and one for unapproved.
        /// With no match, all out values keep their defaults and the method returns false.
        /// </summary>
        public bool IsOnVacationForDate(ArrayList vacations, DateTime date, bool all, out bool approved,
            out string textColor,
            out string backColor, out bool halfDay) {
            approved = false;
            textColor = _logic.Parameters.VacationsTextColor;
            backColor = _logic.Parameters.VacationsBackColor;
            halfDay = false;

            bool stayVac = false;
            
            for(int i = 0; i < vacations.Count; i++) {
                Vacations v = (Vacations)vacations[i];
                // EndDate is compared with its time part, so if EndDate holds midnight, a time
                // later on that last day falls outside the range.
                if(date >= v.StartDate && date <= v.EndDate) {
                    halfDay = v.NumberDays != 1;
                    stayVac = true;
                    approved = v.Approved;
                    if(all) {
                        if(approved) {
                            textColor = "#000000";
                            backColor = "#93C949";
                        } else {
                            textColor = "#000000";
                            backColor = "#EFE15F";
                        }
                    }
                    break;
                }
            }

            return stayVac;
        }

        /// <summary>
        /// Uses the same inclusive range test as the list overload, but on a single record and
        /// without colours.
        /// </summary>
        public bool IsOnVacationForDate(Vacations vacations, DateTime date) {
            if (date >= vacations.StartDate && date <= vacations.EndDate) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The all flag is passed through to the query unchanged.
        /// </summary>
        public ArrayList GetVacations(string idEmployee, bool all = false) {
            ArrayList vacations = new ArrayList();

            DataTable dtVacations = _logic.DbMethods.getEmployeeVacations(idEmployee, all);

            // A null table gives an empty list, so callers can scan the result without checking
            // for null.
            if(dtVacations == null) {
                return  vacations;
            }

            foreach(DataRow dr in dtVacations.Rows) {
                DateTime startDate = Convert.ToDateTime(dr["startDate"]);
                DateTime endDate = Convert.ToDateTime(dr["endDate"]);
                int numberDays = Convert.ToInt32(dr["numberDays"]);
                string observations = dr["observations"].ToString();
                bool approved = Convert.ToBoolean(dr["approved"]);
                string idVacations = dr["idVacations"].ToString();

                vacations.Add(new Vacations(_logic, idVacations, idEmployee, startDate, endDate, numberDays,
                    observations, approved));
            }

            return vacations;
        }

        /// <summary>
        /// Placeholder state for the single-argument constructor, with "0" ids and
        /// DateTime.MinValue dates.
        /// </summary>
        private void InitialiseClassVariables() {
            _approved = false;
            _endDate = DateTime.MinValue;
            _numberDays = 0;
            _observations = string.Empty;
            _startDate = DateTime.MinValue;
            _idEmployee = "0";
            _idVacations = "0";
        }
    }
}
