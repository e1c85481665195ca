/*
 * Runs one kart's items: the roulette started by an item box, the held item, what each press, hold
 * and release of the item button does, the timed effects, and how the kart reacts to items that
 * hit it. Update takes the raw itemButton and itemDirectionAxis, which this class reads but never
 * writes, and turns the button into one-frame press and release edges. It then tidies item state,
 * acts on the press, keeps a held item in place, throws it on release, and finally advances the
 * roulette. myItem, itemEquipped and the three itemInstances slots are shared by every step. An
 * instance still parented to the kart counts as held, and unparenting it counts as using it.
 * LoseAllItems is called by other karts' lightning, and the two collision callbacks damage the
 * kart or start the roulette.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class KartItems : MonoBehaviour
{
	/// <summary>
	/// Sibling components fetched once in Start. Every other method here assumes Start has already
	/// run.
	/// </summary>
	KartMovement movement;
	KartParts kartParts;
	KartController kc;

	/// <summary>
	/// True while the roulette spins. An item box sets it, and it is cleared when itemTimer runs
	/// out or by LoseAllItems. While it is true the button counts as up.
	/// </summary>
	[System.NonSerialized]
	public bool choosingItem=false;
	/// <summary>
	/// Item code, 0 means none. Codes 1–12 form three groups of four (1–4, 5–8, 9–12) where the
	/// offset in the group is the held count minus one, so 4, 8 and 12 are three of a kind. Codes
	/// 15–17 are one to three boost charges, and the other codes are single items.
	/// </summary>
	public byte myItem=0;

	/// <summary>
	/// Roulette countdown in seconds, set to 2.5 by an item box.
	/// </summary>
	float itemTimer=0;
	/// <summary>
	/// Remaining seconds for the timed codes 18, 22 and 24. When it reaches 0 the item ends.
	/// </summary>
	float itemUseTimer=0;
	/// <summary>
	/// Invincibility seconds from a star, counted down in Update.
	/// </summary>
	public float starTimer=0f;
	/// <summary>
	/// Set on this kart by another kart's lightning to 9 minus its place. Here it is only counted
	/// down.
	/// </summary>
	public float lightningLeft=0f;
	/// <summary>
	/// Recomputed every Update from an active bullet (code 22) or starTimer. Other karts' lightning
	/// reads it.
	/// </summary>
	public bool invincible=false;

	[System.NonSerialized]
	public bool itemButton=false;
	bool itemButtonHold=false;
	bool itemButtonPress=false;
	bool itemButtonRelease=false;
	[System.NonSerialized]
	public float itemDirectionAxis=0;
	/// <summary>
	/// For held items this means instances exist. For timed items it means the timer window is
	/// open.
	/// </summary>
	bool itemEquipped=false;

	/// <summary>
	/// Box collider size, used for every spawn offset. Local +x is the side the forward branches
	/// throw from.
	/// </summary>
	Vector3 kartDimensions;
	/// <summary>
	/// Slots by use: 0 for codes 1/4, 1 for code 22 (bulletBill), 2 for code 14, 3 for code 13, 4
	/// for dropped boosts, 5 for every shell, 6 for a dropped star, 7 for the sparkle, 8 for the
	/// shock effect, 9 for the lightning bolt.
	/// </summary>
	public GameObject[] itemPrefabs=new GameObject[10];
	/// <summary>
	/// Up to three spawned items. Singles use slot 0. An entry counts as held only while its parent
	/// is this kart.
	/// </summary>
	public GameObject[] itemInstances=new GameObject[3];


	void Start()
	{
		// A BoxCollider is required on the same object. Without one this line throws and the other
		// references stay unset.
		kartDimensions = GetComponent<BoxCollider>().size;
		kartParts = GetComponent<KartParts>();
		movement = GetComponent<KartMovement>();
		kc = GetComponent<KartController>();
	}

	void Update()
	{
		// Turns the held button into one-frame edges. Press is true only on the frame the hold
		// starts, and Release only on the frame it ends. Everything below reads these edges, not
		// the raw button. While the roulette runs the button counts as up, so a button held
		// when it ends presses on the item drawn.
		if(itemButton && !choosingItem && !itemButtonPress && !itemButtonHold)
		{
			itemButtonHold=true;
			itemButtonPress=true;
		}
		else
		{
			itemButtonPress=false;
		}

		if((!itemButton || choosingItem) && !itemButtonRelease && itemButtonHold)
		{
			itemButtonHold=false;
			itemButtonRelease=true;
		}
		else
		{
			itemButtonRelease=false;
		}

		// A release with an item marks it equipped. This is also what equips a three-of-a-kind
		// set, because the spawn branch below leaves itemEquipped false. With no item the slots
		// are only forgotten, and any objects already spawned stay in the scene.
		if(itemButtonRelease && myItem!=0)
		{
			itemEquipped=true;
		}
		else if(myItem==0)
		{
			itemInstances[0]=null;
			itemInstances[1]=null;
			itemInstances[2]=null;
			itemEquipped=false;
		}

		//Item Prefab Rotations
		Quaternion upRotation=transform.rotation,
				   sideRotation=transform.rotation;
		// Floor of 80: a class factor of 1 gives max(80, 60) = 80, and a factor of 2 gives 120.
		float finalItemSpeed=Mathf.Max(80f,GameController.GetClassSpeedFactor()*60f);
		// upRotation looks along the kart's up and sideRotation along its right. Both use -right
		// as the up hint.
		upRotation.SetLookRotation(transform.up,-transform.right);
		sideRotation.SetLookRotation(transform.right,-transform.right);


		//Item States
		//If equipped but lost instance, reset
		if(myItem==1 || myItem==5 || myItem==9 || myItem==13 || myItem==14)
		{
			// A held single whose instance was destroyed elsewhere compares equal to null, so the
			// item is lost.
			if(itemInstances[0]==null && itemEquipped)
			{
				myItem=0;
				itemEquipped=false;
			}
		}
		//Equipped shell is changed to lesser shell if has more than 1
		if(myItem>1 && myItem<13 && myItem!=5 && myItem!=9 && itemEquipped)
		{
			int shellCount=0;
			for(int i=0; i<3; i++)
			{
				if(itemInstances[i]!=null)
				if(itemInstances[i].transform.parent==transform)
				{
					shellCount++;
				}
			}
			myItem=(byte)(((myItem-1)/4)*4+1+shellCount);
			if(shellCount==0)
			{
				myItem=0;
				itemEquipped=false;
			}
		}

		//Stay in the air if using bullet bill
		itemUseTimer=Mathf.Max(0,itemUseTimer-Time.deltaTime);
		starTimer=Mathf.Max(0,starTimer-Time.deltaTime);
		lightningLeft=Mathf.Max(0,lightningLeft-Time.deltaTime);
		// Ends codes 18, 22 and 24 when their window closes, and restores gravity, the model and
		// layer 0 for all three.
		if(itemUseTimer==0 && (myItem==22 || myItem==18 || myItem==24))
		{
		if(itemEquipped)
		{
			myItem=0;
			itemEquipped=false;
			GetComponent<Rigidbody>().useGravity=true;
			kartParts.kartModel.GetComponent<Renderer>().enabled=true;
			gameObject.layer=0;
		}
		}
		// While the bullet is active the kart is pinned to it. It copies the bullet's position and
		// velocity, eases toward its rotation at deltaTime*15 per frame, hides its own model and
		// moves to layer 9.
		if(myItem==22 && itemUseTimer>0 && itemEquipped && itemInstances[0]!=null)
		{
			transform.position=itemInstances[0].transform.position;
			transform.rotation=Quaternion.Lerp(transform.rotation, itemInstances[0].transform.rotation, Time.deltaTime*15);
			GetComponent<Rigidbody>().velocity=itemInstances[0].GetComponent<Rigidbody>().velocity;
			GetComponent<Rigidbody>().useGravity=false;
			kartParts.kartModel.GetComponent<Renderer>().enabled=false;
			gameObject.layer=9;
		}

		//Star
		if((myItem==22 && itemUseTimer>0 && itemEquipped && itemInstances[0]!=null) || starTimer>0)
		{
			invincible=true;
		}
		else
		{
			invincible=false;
		}


		//Item Uses
		if(itemButtonPress)
		{
			switch(myItem)
			{
				case 0://No Item 
					break;
				case 1://Bomb 
				case 5://Green Shell 
				case 9://Red Shell 
				case 13://Item Box
				case 14: //Coin
					// Singles are only spawned and attached here, half the kart length plus 1 out
					// along x. The throw happens on the release edge further down.
					if(myItem==1)
					{
						//Bomb
						itemInstances[0]=Instantiate(itemPrefabs[0],transform.position,upRotation);
					}
					else if(myItem==5)
					{
						itemInstances[0]=Instantiate(itemPrefabs[5],transform.position,sideRotation);
						itemInstances[0].GetComponent<shell>().type=shell.ShellTypes.Green;
					}
					else if(myItem==9)
					{
						itemInstances[0]=Instantiate(itemPrefabs[5],transform.position,sideRotation);
						itemInstances[0].GetComponent<shell>().type=shell.ShellTypes.Red;
					}
					else if(myItem==13)
					{
						itemInstances[0]=Instantiate(itemPrefabs[3],transform.position,sideRotation);
					}
					else if(myItem==14)
					{
						itemInstances[0]=Instantiate(itemPrefabs[2],transform.position,upRotation);
					}
					itemInstances[0].GetComponent<itemHolding>().inPlace=true;
					itemInstances[0].GetComponent<itemHolding>().owner=gameObject;
					itemInstances[0].transform.parent=transform;
					itemInstances[0].transform.localPosition=new Vector3(kartDimensions.x/2+1f,-(kartDimensions.y*0.4f),0);
					if(myItem==13 || myItem==14)
					{
						// Codes 13 and 14 sit higher and 0.6 further out than the others.
						itemInstances[0].transform.localPosition=new Vector3(kartDimensions.x/2+1.6f,(kartDimensions.y*0.2f),0);
					}
					itemEquipped=true;
					
					break;
				case 2:
				case 3:
				case 4:
				case 6:
				case 7:
				case 8:
				case 10:
				case 11:
				case 12:
					// Only 4, 8 and 12 reach here unequipped. Codes 2, 3, 6, 7, 10 and 11 exist
					// only after a set is equipped, so they always fire. The three copies get
					// rotateID 0–2, a radius from the larger of the kart's x and z, and code 4
					// sits 1.2× higher.
					if(itemEquipped==false && (myItem==4 || myItem==8 || myItem==12))//fill weapons
					{
						if(myItem==4)
						{
							itemInstances[0]=Instantiate(itemPrefabs[0], transform.position, upRotation);
							itemInstances[1]=Instantiate(itemPrefabs[0], transform.position, upRotation);
							itemInstances[2]=Instantiate(itemPrefabs[0], transform.position, upRotation);
						}
						else
						{
							itemInstances[0]=Instantiate(itemPrefabs[5], transform.position, sideRotation);
							itemInstances[1]=Instantiate(itemPrefabs[5], transform.position, sideRotation);
							itemInstances[2]=Instantiate(itemPrefabs[5], transform.position, sideRotation);
							if(myItem==12)
							{
								itemInstances[0].GetComponent<shell>().type=shell.ShellTypes.Red;
								itemInstances[1].GetComponent<shell>().type=shell.ShellTypes.Red;
								itemInstances[2].GetComponent<shell>().type=shell.ShellTypes.Red;
							}
						}
						
						for(int i=0; i<3; i++)
						{
							itemInstances[i].transform.parent=transform;
							itemInstances[i].GetComponent<itemHolding>().rotateID=i;
							itemInstances[i].GetComponent<itemHolding>().rotateRadius=Mathf.Max(kartDimensions.x, kartDimensions.z);
							itemInstances[i].GetComponent<itemHolding>().rotateHeight=kartDimensions.y;
							itemInstances[i].GetComponent<itemHolding>().owner=gameObject;
							if(myItem==4)
							{
								itemInstances[i].GetComponent<itemHolding>().rotateHeight=kartDimensions.y*1.2f;
							}
						}
					}
					else
					{
						//Use item normally
						int shootTo=0;

						//with backward use
						for(int i=2; i>=0; i--)
						{
							if(itemInstances[i]!=null)
							if(itemInstances[i].transform.parent==transform)
							{
								shootTo=i;
								break;
							}
						}
						bool usingBackwards=false;
						itemInstances[shootTo].GetComponent<itemHolding>().inPlace=false;
						// Past ±0.2 the axis decides. In the dead zone shells (>4) go backward and
						// bombs (<5) go forward.
						if(itemDirectionAxis>0.2f)
						{
							usingBackwards=true;
						}
						else if(itemDirectionAxis<-0.2f)
						{
							usingBackwards=false;
						}
						else if(myItem>4)
						{
							usingBackwards=true;
						}

						if(usingBackwards)
						{
							//Use item backwards
							if(myItem<5)
							{
								// A backward bomb is lobbed 36 back and 12 up, plus the kart's own
								// velocity so it leaves relative to the moving kart.
								itemInstances[shootTo].transform.localPosition=new Vector3(-(kartDimensions.x/2)-4,-(kartDimensions.y*0.05f),0);
							itemInstances[shootTo].GetComponent<Rigidbody>().velocity=
									-transform.right*36
									+new Vector3(0,12,0)
									+GetComponent<Rigidbody>().velocity;
							}
							else
							{
								itemInstances[shootTo].transform.localPosition=new Vector3(-(kartDimensions.x/2)-4,-(kartDimensions.y*0.05f),0);
								// Backward shells travel at finalItemSpeed, start from the kart's
								// next waypoint and target place-1. Example: from 3rd place the
								// target is 2.
								itemInstances[shootTo].GetComponent<Rigidbody>().velocity=-transform.right*finalItemSpeed;
								itemInstances[shootTo].GetComponent<shell>().nextWaypoint=movement.nextWaypoint;
								itemInstances[shootTo].GetComponent<shell>().SetTarget(GetComponent<KartController>().place-1);
								itemInstances[shootTo].GetComponent<shell>().trackDelay = 0.04f;
							}
						}
						else
						{
							//Use item forward
							if(myItem<5)
							{
								// A forward bomb is only moved and unparented, with no velocity
								// set, so it drops in front of the kart.
								itemInstances[shootTo].transform.localPosition=new Vector3(kartDimensions.x/2+4,-(kartDimensions.y*0.4f),0);
							}
							else
							{
								itemInstances[shootTo].transform.localPosition=new Vector3(kartDimensions.x/2+4,-(kartDimensions.y*0.05f),0);
								// Forward shells get half speed and no target.
								itemInstances[shootTo].GetComponent<Rigidbody>().velocity=transform.right*(finalItemSpeed/2);
							}
						}

						// Unparenting takes the shot out of the count at the recount step.
						// rotateID -1 is the same value LoseAllItems gives dropped items.
						itemInstances[shootTo].transform.parent=null;
						itemInstances[shootTo].GetComponent<itemHolding>().rotateID=-1;

						itemInstances[shootTo]=null;
					}
					break;
				case 15:
					// Codes 17→16→15→0 spend one charge per press and add 1.5 s of boost each
					// time, 4.5 s over the three presses of code 17.
					movement.boostSeconds+= 1.5f;
					myItem=0;
					itemEquipped=false;
					break;
				case 16:
					movement.boostSeconds+= 1.5f;
					myItem=15;
					itemEquipped=false;
					break;
				case 17:
					movement.boostSeconds+= 1.5f;
					myItem=16;
					itemEquipped=false;
					break;
				case 18:
					
					// The first press opens a 7 s window. Every press inside it sets boost to 1.5
					// rather than adding to it. The window is closed by the timer check near the
					// top.
					if(!itemEquipped)
					{
						movement.boostSeconds=1.5f;
						itemUseTimer=7;
						itemEquipped=true;
					}
					else if(itemUseTimer>0)
					{
						movement.boostSeconds=1.5f;
					}
					break;
				// Spawns a blue-type shell 4 units up and aims it at the best place not yet
				// finished.
				case 19://pufferball
				{
					itemInstances[0]=Instantiate(itemPrefabs[5],transform.position+new Vector3(0,4,0),sideRotation);
					itemInstances[0].GetComponent<shell>().type=shell.ShellTypes.Blue;

					int targetPlace=1;
					bool foundTarget=false;

					// Each finished, participating racer at targetPlace moves the target up one
					// place, and the scan repeats until a pass finds none. Example: 1st and 2nd
					// finished gives 3. It stops searching at place 8.
					do
					{
						foundTarget=true;
						for(int j=0; j<8; j++)
						{
							if(GameController.racer[j].participating && GameController.racer[j].car.GetComponent<KartController>().place==targetPlace
							   && GameController.racer[j].car.GetComponent<KartController>().finished==true)
							{
								foundTarget=false;
								targetPlace++;
							}
						}
					}
					while(!foundTarget && targetPlace<8);
					
					// Falls back to 1st if the target would be this kart or the search never
					// settled.
					if(targetPlace==kc.place || !foundTarget)
					{
						targetPlace=1;
					}

					itemInstances[0].GetComponent<shell>().nextWaypoint=movement.nextWaypoint;
					itemInstances[0].GetComponent<shell>().SetTarget(targetPlace);

					itemInstances[0].GetComponent<Rigidbody>().velocity=-transform.right*finalItemSpeed;
					// Drops the vertical component so the shell starts level.
					itemInstances[0].GetComponent<Rigidbody>().velocity=new Vector3(itemInstances[0].GetComponent<Rigidbody>().velocity.x,0,itemInstances[0].GetComponent<Rigidbody>().velocity.z);

					itemInstances[0].GetComponent<itemHolding>().owner=gameObject;

					itemEquipped=false;
					myItem=0;
					// The shell is not parented, so clearing the slot leaves it in flight.
					itemInstances[0]=null;
				}
					break;
				case 20://star
				{
					GameObject sparkle=Instantiate(itemPrefabs[7],transform.position,Quaternion.identity);
					sparkle.transform.parent=transform;
					
					// invincible is also set here so hits later in this same frame already see it.
					starTimer=6.5f;
					myItem=0;
					itemEquipped=false;
					invincible=true;
				}
					break;
				case 21://lightning
					myItem=0;
					itemEquipped=false;
					// Strikes every other participating racer that is not invincible. The strike
					// lasts 9.5 minus place in seconds (9 minus place for lightningLeft), so 1st
					// gets 8 s and 8th gets 1 s. It also cuts speed to 10%, drops their items and
					// applies Impact(0).
					for(int i=0; i<8; i++)
					{
						if(GameController.racer[i].participating && GameController.racer[i].car!=gameObject)
						{
							if(GameController.racer[i].car.GetComponent<KartItems>().invincible==false)
							{
								//shrink
								GameObject shock=Instantiate(itemPrefabs[8],GameController.racer[i].car.transform.position,Quaternion.identity);
								shock.GetComponent<DestroyAfterTime>().timeBeforeDestrucion=9.5f-GameController.racer[i].car.GetComponent<KartController>().place;
								shock.transform.parent=GameController.racer[i].car.transform;
								

								GameController.racer[i].car.GetComponent<KartItems>().lightningLeft=9-GameController.racer[i].car.GetComponent<KartController>().place;
							 	GameController.racer[i].car.GetComponent<Rigidbody>().velocity=GameController.racer[i].car.GetComponent<Rigidbody>().velocity*0.1f;
								GameController.racer[i].car.GetComponent<KartItems>().LoseAllItems();
								GameController.racer[i].car.GetComponent<KartMovement>().Impact(0);
							}
							//lightning at base
							Instantiate(itemPrefabs[9],GameController.racer[i].car.transform.position+new Vector3(0,100,0),itemPrefabs[9].transform.rotation);
						}
					}
					break;
				case 22://Bullet Bill
					// Only the first press does anything. The bullet spawns 3 up with level
					// velocity finalItemSpeed/1.2 (80 gives about 66.7) and is given the kart's
					// next waypoint. Its 6.2 s window drives the pinning above.
					if(!itemEquipped)
					{
						itemInstances[0]=Instantiate(itemPrefabs[1],transform.position+new Vector3(0,3,0),transform.rotation);
						itemInstances[0].GetComponent<Rigidbody>().velocity=-transform.right*(finalItemSpeed/1.2f);
						itemInstances[0].GetComponent<Rigidbody>().velocity=new Vector3(itemInstances[0].GetComponent<Rigidbody>().velocity.x,0,itemInstances[0].GetComponent<Rigidbody>().velocity.z);
						itemInstances[0].GetComponent<bulletBill>().nextWaypoint=movement.nextWaypoint;
						itemInstances[0].GetComponent<bulletBill>().headingTo=movement.nextWaypoint.transform.position;
						itemUseTimer=6.2f;
						itemEquipped=true;
					}
					break;
				case 23://missileShockwave
					// One blue-type shell per place ahead. From 4th it targets 1, 2 and 3, and
					// from 1st it spawns none but still uses up the item. Each shell overwrites
					// slot 0, which is cleared afterward.
					for(int i=1; i<kc.place; i++)
					{
						itemInstances[0]=Instantiate(itemPrefabs[5],transform.position+new Vector3(0,4,0),sideRotation);
						itemInstances[0].GetComponent<shell>().type=shell.ShellTypes.Blue;
						itemInstances[0].GetComponent<shell>().nextWaypoint=movement.nextWaypoint;
						itemInstances[0].GetComponent<shell>().SetTarget(i);

						itemInstances[0].GetComponent<Rigidbody>().velocity=-transform.right*finalItemSpeed;
						itemInstances[0].GetComponent<Rigidbody>().velocity=new Vector3(itemInstances[0].GetComponent<Rigidbody>().velocity.x,0,itemInstances[0].GetComponent<Rigidbody>().velocity.z);

						itemInstances[0].GetComponent<itemHolding>().owner=gameObject;
					}
					itemEquipped=false;
					myItem=0;
					itemInstances[0]=null;
					break;
				case 24://homingShell
					// The first press opens a 10 s window. Each press fires one shell and takes
					// another 0.4 s off it.
					if(!itemEquipped)
					{
						itemUseTimer=10f;
						itemEquipped=true;
					}
					//using item backwards or forwards!
					if(itemUseTimer>0 && itemEquipped)
					{
						// The dead zone counts as backward here, unlike the set firing above.
						bool usingBackwards=(itemDirectionAxis>-0.2f);
						//Use item normally
						itemInstances[0]=Instantiate(itemPrefabs[5],transform.position,sideRotation);
						// Shell type ordinal 1 with 40% chance, otherwise 0.
						itemInstances[0].GetComponent<shell>().type=(shell.ShellTypes)((Random.value<0.4f) ? 1:0);
						itemInstances[0].GetComponent<itemHolding>().owner=gameObject;
						
						// Parenting first makes the localPosition below relative to the kart. The
						// shell is unparented again at the end of the same press.
						itemInstances[0].transform.parent=transform;
						itemUseTimer-=0.4f;
						if(usingBackwards)
						{
							itemInstances[0].transform.localPosition=new Vector3(-(kartDimensions.x/2)-4,-(kartDimensions.y*0.05f),0);
							itemInstances[0].GetComponent<Rigidbody>().velocity=-transform.right*finalItemSpeed;
							itemInstances[0].GetComponent<shell>().nextWaypoint=movement.nextWaypoint;
							itemInstances[0].GetComponent<shell>().SetTarget(GetComponent<KartController>().place-1);
							itemInstances[0].GetComponent<shell>().trackDelay = 0.04f;
						}
						else
						{
							itemInstances[0].transform.localPosition=new Vector3(kartDimensions.x/2+4,-(kartDimensions.y*0.05f),0);
							itemInstances[0].GetComponent<Rigidbody>().velocity=transform.right*(finalItemSpeed/2);
						}
						
						itemInstances[0].transform.parent=null;
					}
					break;
			}
		}

		//Hold ready for bomb
		if(itemButtonHold)
		{
			switch(myItem)
			{
				case 13://Item Box
				case 14://Coin
				case 1://Bomb 
				case 5://Green Shell 
				case 9://Red Shell
					if(myItem==1 || myItem==14)
					{
						//Bomb
						itemInstances[0].transform.rotation=upRotation;
					}
					else
					{
						itemInstances[0].transform.rotation=sideRotation;
					}
					itemInstances[0].GetComponent<itemHolding>().inPlace=true;
					itemInstances[0].transform.parent=transform;
					
					itemInstances[0].transform.localPosition=new Vector3(kartDimensions.x/2+1f,-(kartDimensions.y*0.4f),0);
					if(myItem==13 || myItem==14)
					{
						itemInstances[0].transform.localPosition=new Vector3(kartDimensions.x/2+1.6f,(kartDimensions.y*0.2f),0);
					}
					break;
			}
		}

		//Release when immediate items
		if(itemButtonRelease)
		{
			bool usingBackwards=false;
			switch(myItem)
			{
				case 13://Item Box
				case 14://Coin
				case 1:
				case 5://Green Shell 
				case 9://Red Shell
					
					itemEquipped=false;
					itemInstances[0].GetComponent<itemHolding>().inPlace=false;
					//Use item backwards or forwards
					if(itemDirectionAxis>0.1f ||
					  myItem==5 || myItem==9 || myItem==14)
					{
						//Use item backwards
						usingBackwards=true;
					}
					if(itemDirectionAxis<-0.1f)
					{
						usingBackwards=false;
					}
					if(usingBackwards)
					{
						if(myItem==1)
						{
							itemInstances[0].transform.localPosition=new Vector3(-(kartDimensions.x/2)-3,-(kartDimensions.y*0.05f),0);
							itemInstances[0].GetComponent<Rigidbody>().velocity=
								-transform.right*36
								+new Vector3(0,12,0)
								+GetComponent<Rigidbody>().velocity;
						}
						else if(myItem==13 || myItem==14)
						{
							// Codes 13 and 14 are lobbed harder than the bomb: 46 back and 16 up,
							// plus the kart's velocity.
							itemInstances[0].transform.localPosition=new Vector3(-(kartDimensions.x/2)-3,(kartDimensions.y*0.2f),0);
							itemInstances[0].GetComponent<Rigidbody>().velocity=
								-transform.right*46
								+new Vector3(0,16,0)
								+GetComponent<Rigidbody>().velocity;
						}
						else if(myItem==5 || myItem==9)
						{
							itemInstances[0].transform.localPosition=new Vector3(-(kartDimensions.x/2)-2,-(kartDimensions.y*0.05f),0);
							itemInstances[0].GetComponent<Rigidbody>().velocity=-transform.right*finalItemSpeed;
							itemInstances[0].GetComponent<shell>().nextWaypoint=movement.nextWaypoint;
							// Same backward targeting as set shells: place-1.
							itemInstances[0].GetComponent<shell>().SetTarget(kc.place-1);
							itemInstances[0].GetComponent<shell>().trackDelay = 0.04f;
						}
					}
					else
					{
						//Use item forward
						if(myItem==5 || myItem==9)
						{
							itemInstances[0].transform.localPosition=new Vector3(kartDimensions.x/2+2,-(kartDimensions.y*0.05f),0);
							itemInstances[0].GetComponent<Rigidbody>().velocity=transform.right*(finalItemSpeed/2);
						}
					}
					itemInstances[0].transform.parent=null;
					myItem=0;
					itemEquipped=false;
					itemInstances[0]=null;
					break;
			}	
		}

		//Item boxes timer
		itemTimer-=Time.deltaTime;

		if(itemTimer<=0)
		{
			itemTimer=0;

			if(choosingItem)
			{
				choosingItem=false;

				byte[] itemArray=new byte[20];
				// Place sets the tier: place × (2.333 − totalPlayers/6), rounded. With 8 players
				// the factor is 1, so tier = place. With 4 players it is about 1.667, so 2nd gives
				// 3 and 4th gives 7. 1st is always tier 1.
				byte itemID=(byte)Mathf.Round(kc.place*(-1f/6*GameController.totalPlayers+2.3333333f));

				if(kc.place==1)
				{
					itemID=1;
				}

				// itemID first holds the tier and then the drawn code. Every table holds codes
				// 1–23 and the only swap is to 24, so the loop ends after one pass.
				do
				{
					switch(itemID)
					{
						case 1:
						default:
							// Each table has 20 entries drawn uniformly, so each copy is a 5%
							// chance. Tier 1 gives code 1 at 25%. A tier outside 1–8 uses this
							// table.
							itemArray = new byte[20]{1,1,1,1,1,
							4,4,4,
							5,5,5,5,5,
							8,8,
							9,
							13,13,13,13};
							break;
						case 2:
							itemArray = new byte[20]{1,4,4,
							5,5,
							8,8,8,
							9,9,9,9,9,
							12,12,
							13,
							14,
							15,15,15};
							break;
						case 3:
							itemArray = new byte[20]{4,5,5,
							8,8,8,
							9,9,9,9,9,
							12,12,
							14,
							15,15,15,15,
							17,
							19};
							break;
						case 4:
							itemArray = new byte[20]{4,
							5,
							8,8,8,
							9,9,9,9,9,
							12,12,
							14,
							15,15,
							17,17,17,
							19,19};
							break;
						case 5:
							itemArray = new byte[20]{5,
							8,8,8,
							9,9,9,9,9,
							12,12,
							14,
							15,
							17,17,17,
							19,19,19,
							20};
							break;
						case 6:
							itemArray = new byte[20]{8,8,
							9,9,9,9,
							12,12,12,
							14,
							15,
							17,17,17,
							18,
							19,19,
							20,20,20};
							break;
						case 7:
							itemArray = new byte[20]{8,
							9,9,
							12,12,12,
							17,17,17,17,
							18,18,18,
							19,
							20,20,20,
							21,
							22,22};
							break;
						case 8:
							itemArray = new byte[20]{
							12,
							17,17,17,
							18,18,18,18,
							20,20,20,20,
							21,21,
							22,22,22,22,22,
							23
							};
							break;
					}

					// Boring and Crazy modes replace the table, with tiers sharing one table in
					// pairs.
					if(GameController.ItemMode==GameController.ItemModes.Boring)
					{
						switch(itemID)
						{
							case 1:
							case 2:
							default:
								itemArray = new byte[20]{1,1,1,1,1,
								4,4,4,
								5,5,5,5,5,
								8,8,
								9,
								13,13,13,13};
								break;
							case 3:
							case 4:
								itemArray = new byte[20]{1,4,4,
								5,5,
								8,8,8,
								9,9,9,9,9,9,9,
								13,
								14,
								15,15,15};
								break;
							case 5:
							case 6:
								itemArray = new byte[20]{4,5,5,
								8,8,8,
								9,9,9,9,9,9,
								14,14,
								15,15,15,15,
								17,
								19};
								break;
							case 7:
							case 8:
								itemArray = new byte[20]{8,8,
								9,9,9,
								12,12,12,12,
								14,14,
								17,17,17,
								18,
								19,19,
								20,20,20};
								break;
						}
					}

					if(GameController.ItemMode==GameController.ItemModes.Crazy)
					{
						switch(itemID)
						{
							case 1:
							case 2:
							default:
								itemArray = new byte[20]{4,5,5,
								8,8,8,
								9,9,9,9,9,
								12,
								14,14,
								15,15,15,15,
								17,
								19};
								break;
							case 3:
							case 4:
								itemArray = new byte[20]{8,8,8,
								9,9,9,
								12,12,12,
								14,14,
								15,
								17,17,17,
								19,19,19,
								20,
								23};
								break;
							case 5:
							case 6:
								itemArray = new byte[20]{8,9,9,9,
								12,12,12,
								17,17,17,
								18,18,
								19,20,20,20,
								21,22,22,
								23};
								break;
							case 7:
							case 8:
								itemArray = new byte[20]{12,
								17,17,17,17,
								18,18,18,18,
								20,20,20,
								21,21,
								22,22,22,22,
								23,23};
								break;
						}
					}

					itemID=itemArray[Random.Range(0,20)];
					// A drawn 8 or 9 becomes 24 with 7% chance. In tier 1, 8 or 9 comes up 15% of
					// the time, so 24 comes up about 1%.
					if(itemID==8 || itemID==9)
					{
						if(Random.value<0.07f)
						{
							itemID=24;//homing shell
						}
					}
				}
				while(itemID<0 || itemID>24);

				myItem=itemID;
			}
		}
		else if(choosingItem && Time.renderedFrameCount%5==0)
		{
			// Shows a random code from 1 to 21 every fifth rendered frame. Once that makes myItem
			// nonzero, further boxes hit during the roulette do not restart it.
			myItem=(byte)Random.Range(1,22);
		}
	}

	void OnTriggerEnter(Collider col)
	{
		// The parent check skips this kart's own held items.
		if(col.gameObject.tag=="Items" && col.gameObject.transform.parent!=transform)
		{
			//shell hit player, hurt if not star
			if(col.gameObject.GetComponent<shell>()!=null)
			{
				movement.ShellHit(ref col);
			}
			// Matches the prefab name with and without the "(Clone)" suffix that Instantiate adds.
			if(col.gameObject.name=="item_bananaPrefab(Clone)" ||
		        col.gameObject.name=="item_bananaPrefab")
			{
				//banana trap, hurt if not star
				Destroy(col.gameObject);

				// The banana's owner celebrates only when it hit someone else.
				if(col.gameObject.GetComponent<itemHolding>().owner!=gameObject)
				{
					col.gameObject.GetComponent<itemHolding>().owner.GetComponent<KartEffects>().CelebrateOnce(true);
				}
				if(!invincible)
					movement.Impact(0);
			}
		}

		//item box
		if(col.tag=="Item Box")
		{
			// The box is always destroyed, but the 2.5 s roulette starts only for an empty-handed
			// kart.
			col.gameObject.GetComponent<itemBox>().DestroyWithParticles();

			if(myItem==0)
			{
				itemEquipped=false;
				itemTimer=2.5f;
				choosingItem=true;
			}
		}
	}

	void OnCollisionEnter(Collision col)
	{
		if(col.gameObject.tag=="Items" && col.gameObject.transform.parent!=transform)
		{
			//shell hit player, hurt if not star
			if(col.gameObject.GetComponent<shell>()!=null)
			{
				Collider hitCollider=col.collider;
				movement.ShellHit(ref hitCollider);
			}
			if(col.gameObject.name=="item_bananaPrefab(Clone)" ||
		        col.gameObject.name=="item_bananaPrefab")
			{
				//banana trap, hurt if not star
				Destroy(col.gameObject);

				if(col.gameObject.GetComponent<itemHolding>().owner!=gameObject)
				{
					col.gameObject.GetComponent<itemHolding>().owner.GetComponent<KartEffects>().CelebrateOnce(true);
				}
				if(!invincible)
					movement.Impact(0);
			}
			if(col.gameObject.name=="item_fakeItemBox(Clone)" ||
		        col.gameObject.name=="item_fakeItemBox")
			{
				//fake item box, hurt if not star
				Destroy(col.gameObject);

				// A red shock effect lasts 2.2 s, and the hit uses Impact(1) rather than
				// Impact(0).
				GameObject shock=Instantiate(itemPrefabs[8],transform.position,Quaternion.identity);
				shock.GetComponent<DestroyAfterTime>().timeBeforeDestrucion=2.2f;
				shock.transform.parent=transform;
				ParticleSystem.MainModule shockMain=shock.GetComponent<ParticleSystem>().main;
				shockMain.startColor=Color.red;

				if(col.gameObject.GetComponent<itemHolding>().owner!=gameObject)
				{
					col.gameObject.GetComponent<itemHolding>().owner.GetComponent<KartEffects>().CelebrateOnce(true);
				}
				if(!invincible)
					movement.Impact(1);
			}
			// Touching a loose mushroom or star prefab grants its effect, whoever dropped it.
			if(col.gameObject.name=="item_mushroomPrefab(Clone)" ||
		        col.gameObject.name=="item_mushroomPrefab")
			{
				Destroy(col.gameObject);
				movement.boostSeconds+= 1.5f;
			}
			if(col.gameObject.name=="item_starPrefab(Clone)" ||
		        col.gameObject.name=="item_starPrefab")
			{
				Destroy(col.gameObject);

				GameObject sparkle=Instantiate(itemPrefabs[7],transform.position,Quaternion.identity);
				sparkle.transform.parent=transform;

				starTimer=6.5f;
				invincible=true;
			}
		}
	}

	public void LoseAllItems()
	{
		// Nothing is lost while a star or an active bullet is running.
		if(starTimer>0 || (myItem==22 && itemUseTimer>0 && itemEquipped))
		{
			return;
		}

		// Also cancels a running roulette, and the display value is cleared at the end.
		choosingItem=false;
		itemTimer=0;

		//put all on floor
		for(int i=0; i<3; i++)
		{
			// Held instances are unparented and released where they are. itemEquipped is left
			// alone, and the next Update clears it because myItem is 0.
			if(itemInstances[i]!=null)
			{
				itemInstances[i].transform.parent=null;

				if(itemInstances[i].GetComponent<itemHolding>()!=null)
				{
					itemInstances[i].GetComponent<itemHolding>().rotateID=-1;
					itemInstances[i].GetComponent<itemHolding>().inPlace=false;
				}
			}
		}

		//spin direction of everything
		float[] radianPosition=new float[3]{Random.Range(0f,6.28f),
											Random.Range(0f,6.28f),
											Random.Range(0f,6.28f)};
		Vector2[] itemsVector=new Vector2[3]{new Vector2(Mathf.Cos(radianPosition[0]),Mathf.Sin(radianPosition[0]))*6f,
											 new Vector2(Mathf.Cos(radianPosition[1]),Mathf.Sin(radianPosition[1]))*6f,
											 new Vector2(Mathf.Cos(radianPosition[2]),Mathf.Sin(radianPosition[2]))*6f};

		// Boost charges scatter one prefab 4 each (codes 15–17 drop one to three) and a star drops
		// prefab 6. Other codes drop nothing extra.
		switch(myItem)
		{
			case 15:GameObject fake=Instantiate(itemPrefabs[4],transform.position
													+new Vector3(itemsVector[0].x,0,itemsVector[0].y),
													transform.rotation*itemPrefabs[4].transform.rotation);
					break;
			case 16:Instantiate(itemPrefabs[4],transform.position
													+new Vector3(itemsVector[0].x,0,itemsVector[0].y),
													transform.rotation*itemPrefabs[4].transform.rotation);
					Instantiate(itemPrefabs[4],transform.position
													+new Vector3(itemsVector[1].x,0,itemsVector[1].y),
													transform.rotation*itemPrefabs[4].transform.rotation);
					break;
			case 17:Instantiate(itemPrefabs[4],transform.position
													+new Vector3(itemsVector[0].x,0,itemsVector[0].y),
													transform.rotation*itemPrefabs[4].transform.rotation);
					Instantiate(itemPrefabs[4],transform.position
													+new Vector3(itemsVector[1].x,0,itemsVector[1].y),
													transform.rotation*itemPrefabs[4].transform.rotation);
					Instantiate(itemPrefabs[4],transform.position
													+new Vector3(itemsVector[2].x,0,itemsVector[2].y),
													transform.rotation*itemPrefabs[4].transform.rotation);
					break;
			case 20:Instantiate(itemPrefabs[6],transform.position
													+new Vector3(itemsVector[0].x,0,itemsVector[0].y),
													transform.rotation*itemPrefabs[6].transform.rotation);
					break;
		}

		myItem=0;
	}
}
