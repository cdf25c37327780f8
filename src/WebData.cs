/*
 * Downloads the weather service's area list as JSON, turns its five levels of areas into flat
 * lists, and flattens them into one REGIONDATA entry per office on a WeatherData the caller
 * supplies. Each entry gets a "center-office" label and the codes and names of the lowest-level
 * areas reached by walking office, then class10s, then class15s, then class20s through their
 * comma-joined child codes. After that walk, GetRegionList loads latitude and longitude points
 * from an embedded JSON resource into the shared static GeoList. Errors are swallowed: GetHtml
 * turns any exception into an empty string, and GetRegionList reports failure only through
 * IsError.
 */
using Codeplex.Data;
using ControlLibrary;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace WeatherBoard
{
    public class WebData
    {
        /// <summary>
        /// One entry of the "centers" object. code is the JSON key, and children holds the child
        /// codes, each followed by a comma.
        /// </summary>
        public class Centers
        {
            public string code;
            public string name;
            public string enName;
            public string officeName;
            public string children;

            /// <summary>
            /// String concatenation treats a null field as empty text, so a value missing from the
            /// JSON prints as nothing after its label.
            /// </summary>
            public override string ToString()
            {
                return "code:" + code + " name:" + name + " enName:" + enName + " officeName:" + officeName + " children:" + children;
            }

        }

        /// <summary>
        /// One entry of the "offices" object. parent is the center code used to build the region
        /// label, and children lists class10s codes, each followed by a comma; the walk in
        /// GetRegionList starts here.
        /// </summary>
        public class Offices
        {
            public string code;
            public string name;
            public string enName;
            public string officeName;
            public string parent;
            public string children;
            public override string ToString()
            {
                return "code:" + code + " name:" + name + " enName:" + enName + " officeName:" + officeName + " parent:" + parent + " children:" + children;
            }
        }

        /// <summary>
        /// Middle level whose children string holds class15s codes in the same comma-terminated
        /// form.
        /// </summary>
        public class Class10s
        {
            public string code;
            public string name;
            public string enName;
            public string parent;
            public string children;
            public override string ToString()
            {
                return "code:" + code + " name:" + name + " enName:" + enName + " parent:" + parent + " children:" + children;
            }
        }

        /// <summary>
        /// Level whose children string holds class20s codes; it is the last level the walk splits.
        /// </summary>
        public class Class15s
        {
            public string code;
            public string name;
            public string enName;
            public string parent;
            public string children;

            public override string ToString()
            {
                return "code:" + code + " name:" + name + " enName:" + enName + " parent:" + parent + " children:" + children;
            }
        }

        /// <summary>
        /// Leaf level with no children field; the code and name of each class20s entry reached by
        /// the walk become a PLACECODE.
        /// </summary>
        public class Class20s
        {
            public string code;
            public string name;
            public string enName;
            public string kana;
            public string parent;
            public override string ToString()
            {
                return "code:" + code + " name:" + name + " enName:" + enName + " kana:" + kana + " parent:" + parent;
            }
        }


        /// <summary>
        /// Static, so it is shared by every WebData instance. Only LoadGeometry fills it, and it
        /// appends without clearing, so each successful load adds another copy of every point.
        /// </summary>
        public static List<GEOMETRY> GeoList { get; private set; } = new List<GEOMETRY>();

        /// <summary>
        /// Any exception from Libs.GetHtmlData becomes an empty string, so callers cannot tell a
        /// failed request from an empty body.
        /// </summary>
        public async Task<string> GetHtml(string url)
        {
            string retData = "";
            try
            {
                 retData = await Libs.GetHtmlData(url);
            }
            catch (Exception)
            {
                retData = string.Empty;
            }
            return retData;

        }

        /// <summary>
        /// 市町村コードの取得
        /// </summary>
        /// <returns></returns>
        public async Task<WeatherData> GetRegionList(WeatherData wd)
        {
            // IsError is set first so that an empty download or any caught exception leaves it
            // true; only the end of the success path clears it. Entries already added to
            // RegionCode before an exception stay there.
            wd.IsError = true;
            string url = "https://www.jma.go.jp/bosai/common/const/area.json";
            try
            {
                string jsonstr = await GetHtml(url);
                // An empty result means the download failed, and wd comes back with no new
                // entries.
                if (!string.IsNullOrEmpty(jsonstr))
                {
                    dynamic obj = DynamicJson.Parse(jsonstr);
                    dynamic centers = obj["centers"];
                    List<Centers> CenterList = new List<Centers>();
                    // Each tmp is a key/value pair from the JSON object: the key becomes code and
                    // the value supplies the other fields.
                    foreach (dynamic tmp in centers)
                    {
                        dynamic one = tmp.Value;
                        Centers c = new Centers()
                        {
                            code = tmp.Key,
                            name = one.name,
                            enName = one.enName,
                            officeName = one.officeName,
                        };
                        // Child codes are joined with a trailing comma, so ["A","B"] becomes
                        // "A,B,"; the same form is built for the other levels with children.
                        string str = "";
                        foreach (object s in one.children)
                        {
                            str += string.Format("{0},", s);
                        }
                        c.children = str;
                        CenterList.Add(c);
                    }
                    dynamic office = obj["offices"];
                    List<Offices> OfficeList = new List<Offices>();
                    foreach (dynamic tmp in office)
                    {
                        dynamic one = tmp.Value;
                        Offices c = new Offices()
                        {
                            code = tmp.Key,
                            name = one.name,
                            enName = one.enName,
                            officeName = one.officeName,
                            parent = one.parent
                        };
                        string str = "";
                        foreach (object s in one.children)
                        {
                            str += string.Format("{0},", s);
                        }
                        c.children = str;
                        OfficeList.Add(c);
                    }
                    dynamic class10s = obj["class10s"];
                    List<Class10s> Class10sList = new List<Class10s>();
                    foreach (dynamic tmp in class10s)
                    {
                        dynamic one = tmp.Value;
                        Class10s c = new Class10s()
                        {
                            code = tmp.Key,
                            name = one.name,
                            enName = one.enName,
                            parent = one.parent
                        };
                        string str = "";
                        foreach (object s in one.children)
                        {
                            str += string.Format("{0},", s);
                        }
                        c.children = str;
                        Class10sList.Add(c);
                    }
                    dynamic class15 = obj["class15s"];
                    List<Class15s> Class15sList = new List<Class15s>();
                    foreach (dynamic tmp in class15)
                    {
                        dynamic one = tmp.Value;
                        Class15s c = new Class15s()
                        {
                            code = tmp.Key,
                            name = one.name,
                            enName = one.enName,
                            parent = one.parent
                        };
                        string str = "";
                        foreach (object s in one.children)
                        {
                            str += string.Format("{0},", s);
                        }
                        c.children = str;
                        Class15sList.Add(c);
                    }
                    dynamic class20 = obj["class20s"];
                    List<Class20s> Class20sList = new List<Class20s>();
                    foreach (dynamic tmp in class20)
                    {
                        dynamic one = tmp.Value;
                        Class20s c = new Class20s()
                        {
                            code = tmp.Key,
                            name = one.name,
                            enName = one.enName,
                            kana = one.kana,
                            parent = one.parent
                        };
                        Class20sList.Add(c);
                    }
                    // Class20s codes are collected for each office by following child codes down
                    // three levels. Find is a linear search, so the cost grows with the size of
                    // each list.
                    foreach (Offices tmpO in OfficeList)
                    {
                        REGIONDATA regdata = new REGIONDATA()
                        {
                            v = new List<PLACECODE>(),
                        };

                        // Splitting "A,B," gives "A", "B" and a trailing empty element. Every
                        // element is looked up, and only codes that match an entry go on to the
                        // next level.
                        string[] childrenC10s = tmpO.children.Split(',');
                        for (int i = 0; i < childrenC10s.Length; i++)
                        {
                            string retClass10scode = childrenC10s[i];
                            Class10s searchC10 = Class10sList.Find(n => n.code == retClass10scode);
                            if (searchC10 != null)
                            {
                                string[] childrenC15s = searchC10.children.Split(',');
                                for (int j = 0; j < childrenC15s.Length; j++)
                                {
                                    string retClass15scode = childrenC15s[j];
                                    Class15s searchC15 = Class15sList.Find(n => n.code == retClass15scode);
                                    if (searchC15 != null)
                                    {
                                        string[] childrenC20s = searchC15.children.Split(',');
                                        for (int k = 0; k < childrenC20s.Length; k++)
                                        {
                                            string retClass20scode = childrenC20s[k];
                                            Class20s searchC20 = Class20sList.Find(n => n.code == retClass20scode);
                                            // PLACECODE entries are added in the order the child
                                            // codes appear, level by level.
                                            if (searchC20 != null)
                                            {
                                                regdata.v.Add(new PLACECODE() { code = searchC20.code, place = searchC20.name });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        //search center 
                        Centers cen = CenterList.Find(n => n.code == tmpO.parent);
                        if (cen != null)
                        {
                            //山口が内包されない場合の対応
                            string retcenter = cen.name;
                            // A center whose name marks Chugoku without Yamaguchi is labelled just
                            // "中国地方".
                            if (0 <= cen.name.IndexOf("中国地方（山口県を除く）"))
                            {
                                retcenter = "中国地方";
                            }

                            //山口が一緒になる場合の対応
                            if (0 <= cen.name.IndexOf("九州北部地方（山口県を含む）"))
                            {
                                if (0 <= tmpO.name.IndexOf("山口県"))
                                {
                                    retcenter = "中国地方";
                                }
                                else
                                {
                                    retcenter = "九州北部地方";
                                }
                            }
                            // The label is the center's display name and the office name, joined
                            // by a hyphen.
                            regdata.region = retcenter + "-" + tmpO.name;
                            regdata.code = tmpO.code;
                        } 
                        wd.RegionCode.Add(regdata);
                    }
                    // Geometry is loaded only after every office has been processed, and only when
                    // the download returned content.
                    LoadGeometry();
                    wd.IsError = false;
                }
            }
            catch (WebException we)
            {
                if (we.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = (HttpWebResponse)we.Response;
                }
            }
            catch (Exception)
            {
            }

            return wd;
        }

        /// <summary>
        /// Returns false on any exception, for example when the resource is missing, because
        /// StreamReader throws on a null stream. Points appended before a failure stay in GeoList.
        /// </summary>
        public bool LoadGeometry()
        {
            try
            {
                string json = string.Empty;
                // The manifest name is the assembly's default namespace, then the folder, then the
                // file name. It must match exactly or the stream is null.
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("WeatherBoard.Resources.GeometryData.json"))
                {
                    json = new StreamReader(s).ReadToEnd();
                }
                // The expected shape is {"Location":{"Param":[{"Code":…,"Lat":…,"Lon":…}]}},
                // mapped through JsonData, Root and Param below.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JsonData));
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
                stream.Seek(0, SeekOrigin.Begin);
                JsonData jsondata = ser.ReadObject(stream) as JsonData;
                // If the cast gives null or Geo is missing, the dereference throws, the exception
                // is caught, and the method returns false.
                foreach (var tmp in jsondata.Top.Geo)
                {
                    WebData.GeoList.Add(new GEOMETRY() { code = tmp.Code, latitude = tmp.Lat, longitude = tmp.Lon });
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The DataMember names must match the JSON keys exactly. A key that is absent leaves its
        /// property at its default value.
        /// </summary>
        [DataContract]
        public class JsonData
        {
            [DataMember(Name = "Location")]
            public Root Top { get; set; }
        }
        [DataContract]
        public class Root
        {

            [DataMember(Name = "Param")]
            public Param[] Geo { get; set; }
        }
        [DataContract]
        public class Param
        {
            /// <summary>
            /// Code is read as a JSON number into an int and copied into GEOMETRY.code together
            /// with Lat and Lon.
            /// </summary>
            [DataMember(Name = "Code")]
            public int Code { get; set; }
            [DataMember(Name = "Lat")]
            public double Lat { get; set; }
            [DataMember(Name = "Lon")]
            public double Lon { get; set; }
        }
    }
}
