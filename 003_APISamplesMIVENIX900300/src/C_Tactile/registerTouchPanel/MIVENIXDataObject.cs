/*
 * Holds id/designation/complement records read from a DataTable, offers lookups in both
 * directions, and lets the user pick a record in a list form. MIVENIXDataObjectList builds the
 * records from the id, designation and complement columns, and MIVENIXChooseDataObjectForm passes
 * that list to QUAMERA.ChooseListViewForm.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QUAMERA;

namespace MIVENIX
{
    public class MIVENIXDataObject
    {
        public int id;
        public string designation;
        public string complement;

        public MIVENIXDataObject(int v_id, string v_des)
        {
            this.id = v_id;
            this.designation = v_des;
        }

        public MIVENIXDataObject()
        {
        }

        /// <summary>
        /// With id 5, designation "Lunch" and complement "x" this gives "5 - Lunch - x"; an empty
        /// complement drops the last part.
        /// </summary>
        public override string ToString()
        {
            if (this.complement != "")
            {
                return id.ToString() + " - " + designation + " - " + complement;
            }

            return id.ToString() + " - " + designation;
        }
        public string ToStringNoID()
        {
            if (this.complement != "")
            {
                return  designation + " - " + complement;
            }

            return designation;
        }
    }

    public class MIVENIXDataObjectList
    {
        private List<MIVENIXDataObject> _list = new List<MIVENIXDataObject>();

        public List<MIVENIXDataObject> items
        {
            get
            {
                return _list;
            }
        }

        public MIVENIXDataObjectList(DataTable dt)
        {
            loadFromtable(dt);
        }

        /// <summary>
        /// Appends to the existing list without clearing it, so a second load duplicates entries; a
        /// row whose read throws is skipped silently.
        /// </summary>
        public void loadFromtable(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    MIVENIXDataObject o = new MIVENIXDataObject();
                    o.id = QUAMERADataRow.getInt_CheckExists(dr, "id");
                    o.designation = QUAMERADataRow.getString_CheckExists(dr, "designation");
                    o.complement = QUAMERADataRow.getString_CheckExists(dr, "complement");
                    _list.Add(o);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Compares designations case-insensitively through ToLower and returns the first match, or
        /// 0 when nothing matches.
        /// </summary>
        public int getID(string designation)
        {
            foreach (MIVENIXDataObject o in _list)
            {
                if (o.designation.ToLower() == designation.ToLower())
                {
                    return o.id;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the first match by id, or string.Empty when the id is absent.
        /// </summary>
        public string getDesignation(int id)
        {
            foreach (MIVENIXDataObject o in _list)
            {
                if (o.id == id)
                {
                    return o.designation;
                }
            }

            return string.Empty;
        }
    }

    public class MIVENIXChooseDataObjectForm
    {
        /// <summary>
        /// Returns the chosen record, or null when the chooser returns null.
        /// </summary>
        public static MIVENIXDataObject choose(DataTable dt, string msg)
        {
            MIVENIXDataObjectList ld = new MIVENIXDataObjectList(dt);
            object retobject = (MIVENIXDataObject)QUAMERA.ChooseListViewForm.chooseObject(ld.items.ToArray(), msg);
            if (retobject != null)
            {
                return (MIVENIXDataObject)retobject;
            }
            else
            {
                return null;
            }

        }
    }
}
