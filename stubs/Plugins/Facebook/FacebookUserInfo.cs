// Stand-in for the FacebookSNS plugin: the signed-in user's profile.
public class FacebookUserInfo
{
	public string id;
	public string userName;
	public string name;
	public string firstName;
	public string middleName;
	public string lastName;
	public string gender;
	public string email;
	public string locale;
	public string birthday;
	public string link;
	public string country;
	public string state;
	public string city;
}
