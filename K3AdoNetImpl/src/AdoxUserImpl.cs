/*
 * Wraps one ADOX user object, either built by Create for later appending through
 * AdoxCatalogImpl.AddUser or found by name in the catalog set with SetCatalog. Open needs that
 * catalog, while Create only uses it, when present, to set the parent catalog. Password changes
 * and the name read work on the User property and log failures, returning false or null.
 */
using System;

using ADODB;
using ADOX;

namespace K3AdoNetImpl
{
    
    public class AdoxUserImpl : AdoBaseImpl
    {

        private AdoxCatalogImpl m_ctg;

        public User User { get; private set; }


        public AdoxUserImpl()
        {
        }


        public void SetCatalog(AdoxCatalogImpl ctg)
        {
            m_ctg = ctg;
        }


        public bool Create(String userName)
        {
            try
            {
                Type v_type = Type.GetTypeFromCLSID(new Guid("00000618-0000-0010-8000-00AA006D2EA4"));
                User v_user = (User)Activator.CreateInstance(v_type);
                v_user.Name = userName;
                User = v_user;

                if (m_ctg != null)
                {
                    User.ParentCatalog = m_ctg.Catalog;
                }

                return (User != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool Open(string userName)
        {
            try
            {
                // An unknown name throws inside the indexer, which is logged and leaves User
                // unchanged.
                User = m_ctg.Catalog.Users[userName];
                return (User != null);
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public bool ChangePwd(string oldPwd, string newPwd)
        {
            try
            {
                // If User is unset or the provider rejects the change, the exception is logged and
                // false returned.
                User.ChangePassword(oldPwd, newPwd);
                return true;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return false;
        }


        public string GetName()
        {
            try
            {
                return User.Name;
            }
            catch (Exception v_e)
            {
                logError(v_e);
            }
            return null;
        }


    }

}
