/*
 * Models a switching valve with two to six ports and two to four positions, as an object whose
 * overridden hooks the lorvenor.asi host calls. getconnexion___ lays out the connection points and
 * stores in D the terminal, pilot and probe positions that run___ reads, and it is the only code
 * that sets them. On each step run___ turns the four drive slots (coils, pilots, linked variables,
 * mechanical neighbours, springs) into a position etat___. It then reports that position's joined
 * ports through matrixout and matrixwrite, while mouseevent___ moves etat___ for hand drives.
 * draw___, visudraw___ and afterrun___ share the pleaseredraw___ bits and one square layout, and
 * all state lives in D, which dllinit___ mirrors into an unmanaged block that validatedata___
 * copies both ways.
 */
#define y_unity
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using AppDomain = System.AppDomain;
using UnityEngine.SceneManagement;
using static lorvenor.asi;
using System.Collections.Generic;
using System.Runtime.InteropServices;

partial class asi_valvehydr : lorvenor.asi.asiobj
 {
  /// <summary>
  /// Combines the four drive slots into two requests: bool1 toward etat 1 (side 1) and bool2 toward
  /// etat 0 (side 2). It then settles etat___ by model, refreshes the port lamps and reports the
  /// passages of the chosen position. When a slot is inactive, a spring on the opposite side adds
  /// its own request, so a released two-position valve springs back. iEllapsed is only handed on to
  /// the runvalve helpers, which do not use it.
  /// </summary>
  public override void run___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite)
   {
   int bool1,bool2,i;
   // proportionnal___ 1 or 2 skips the whole drive evaluation and leaves etat___ as it stands; 2
   // also skips the lamp refresh further down.
   if (D.proportionnal___!=1 && D.proportionnal___!=2)
    {
      bool1=0;bool2=0;i=0;
      // Mechanical kinds probe a 12x12 square centred on the slot's anchor (set by
      // getconnexion___) for a neighbouring object. Kind 14 counts any connection as active, 15
      // only a positive speed from that neighbour and 16 only a negative one. The speed is tested
      // only when the neighbour reports one (ob); the (int) cast needs a boxed int.
      if (D.drive1___==14||D.drive1___==15||D.drive1___==16) 
        {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2apos1x___,c2=D.mec2apos1y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.drive1___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,ASI_OBJPARAM_SPEED,ref o,ref ob))
                               {
                                if (D.drive1___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
       }
      // Kind 10 on drive1 sets etat___ directly from the variable named by the symbol: non-zero
      // gives 1, zero gives 0. With an empty symbol or a failed read the state is left alone. The
      // final block also treats kind 10 as blocking the return to centre.
      if (D.drive1___==10)
        if (D.drive1elecmecsymbol___[0]!=0x00) {int t_e=0;if (quickvarread(D.drive1elecmecsymbol___,ref t_e)) D.etat___=(t_e!=0)?1u:0u;}
      if ((D.drive1___==12 && D.drive1elecmecsymbol___[0]!=0x00)||D.drive1___==4||D.drive1___==13||D.drive1___==11||D.drive1___==5||D.drive1___==14||D.drive1___==15||D.drive1___==16||D.drive1___==8||D.drive1___==9) 
       {
        // quickread1 records whether this call's read succeeded. On failure drive1elecmecvalue
        // keeps its previous value, so the last known input still counts.
        D.quickread1___=0;
        if (D.drive1elecmecsymbol___[0]!=0x00) 
         {int t_e=0;
          if (quickvarread(D.drive1elecmecsymbol___,ref t_e))
           {D.quickread1___=1;D.drive1elecmecvalue___=t_e;}
         }
         // An active slot (probe or variable) requests side 1. Otherwise a spring (1 or 18) on
         // drive2 or driveb2 requests side 2, but only for the two-position models 0, 2, 3 and 5.
         // The three- and four-position models go back to the centre in the final block instead.
         if (i!=0 || D.drive1elecmecvalue___!=0) bool1=1;
         else if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
       }
      // Kinds 3, 6 and 8 are pilots that are active at or above the threshold: with the default
      // 800, an input of 800 activates and 799.9 does not. Kind 8 also went through the electric
      // block above, so both inputs can set requests in the same call.
      if (D.drive1___==3 || D.drive1___==8 || D.drive1___==6) 
        {
        if (matrixin[D.pneucmdpos1___]>=D.seuilpneu1A___) 
         {
          D.drive1pneuvalue___=1;bool1=1;
         }
         else 
         {
          D.drive1pneuvalue___=0;
          if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=8 && D.model___!=6&& D.model___!=7) bool2=1;
         }
       }
      // A coil without a symbol reads its two terminals, eleccmdpos1 and the next index, which
      // getconnexion___ hands out as a pair. It is energised when the voltage across them is at
      // least 12 in either direction: 24 and 0 or 0 and 24 both give |o| = 24.
      if (D.drive1___==12 && D.drive1elecmecsymbol___[0]==0x00)
        {
         double o=matrixin[D.eleccmdpos1___]-matrixin[D.eleccmdpos1___+1];
         // The visuelec flags record whether each terminal on its own is at 12 or more,
         // independent of the difference.
         D.visuelec21___=(matrixin[D.eleccmdpos1___]>=12)?1u:0u;
         D.visuelec31___=(matrixin[D.eleccmdpos1___+1]>=12)?1u:0u;
         // While yengine_e___ is non-zero the terminals are neither evaluated nor written back,
         // and the coil keeps the state of the last evaluated call.
         if (D.yengine_e___==0)
          {
          if (Math.Abs(o)>=12) 
            {
              D.drive1elecmecvalue___=1;bool1=1;
            }
          else
           {
            D.drive1elecmecvalue___=0;
            if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=8 && D.model___!=6 && D.model___!=7) bool2=1;
           }
          // Each terminal is written back as a 9:1 blend with the other, which moves each voltage
          // a tenth of the way toward its partner. Inputs 24 and 0 give 21.6 and 2.4. A
          // matrixwrite of 1 marks these as values, unlike the 2 that passages() uses.
          matrixout[D.eleccmdpos1___]=(matrixin[D.eleccmdpos1___]*9+matrixin[D.eleccmdpos1___+1])/10;
          matrixout[D.eleccmdpos1___+1]=(matrixin[D.eleccmdpos1___+1]*9+matrixin[D.eleccmdpos1___])/10;
          matrixwrite[D.eleccmdpos1___]=1;
          matrixwrite[D.eleccmdpos1___+1]=1;
          }
         else if (D.drive1elecmecvalue___==1) bool1=1;
         else if (D.drive2___==1 || D.driveb2___==1|| D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=8  && D.model___!=6 && D.model___!=7) bool2=1;
        }  
      // Kinds 7 and 9 invert the pilot test, so the slot is active while the input is below the
      // threshold. Kind 9 also passed through the electric block.
      if (D.drive1___==7 || D.drive1___==9) 
        {
        if (matrixin[D.pneucmdpos1___]<D.seuilpneu1A___) 
         {
          D.drive1pneuvalue___=1;bool1=1;
         }
         else 
         {
          D.drive1pneuvalue___=0;
          if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
         }
       }   
       
       
       // i is cleared so that drive1's probe result cannot count for drive2. For this slot the
       // probe runs only for kind 14, so i becomes 1 only on a connection.
       i=0;
       if (D.drive2___==14) 
         {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2apos2x___,c2=D.mec2apos2y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.drive2___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,ASI_OBJPARAM_SPEED,ref o,ref ob))
                               {
                                if (D.drive2___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
        }
       // drive2 mirrors drive1 with the sides swapped: an active slot requests side 2, and a
       // spring on drive1 or driveb1 requests side 1. Kind 10 has no direct-set branch here; it
       // only blocks the centre return at the end.
       if ((D.drive2___==12 && D.drive2elecmecsymbol___[0]!=0x00)||D.drive2___==4||D.drive2___==11||D.drive2___==13||D.drive2___==5||D.drive2___==14||D.drive2___==15||D.drive2___==16||D.drive2___==8||D.drive2___==9) 
         {
          D.quickread2___=0;
          if (D.drive2elecmecsymbol___[0]!=0x00)  
            {int t_e=0;
              if (quickvarread(D.drive2elecmecsymbol___,ref t_e)) 
               {D.quickread2___=1;D.drive2elecmecvalue___=t_e;
               }
               }
             if (i!=0 || D.drive2elecmecvalue___!=0) bool2=1;
             else if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
         }
       // This is the drive2 pilot, compared against its own threshold seuilpneu2A.
       if (D.drive2___==3 || D.drive2___==6 || D.drive2___==8) 
        {
         if (matrixin[D.pneucmdpos2___]>=D.seuilpneu2A___) 
          {
           D.drive2pneuvalue___=1;bool2=1;
          }
         else 
          {
           D.drive2pneuvalue___=0;
           if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
          }
        }
       // Same coil test as drive1, on the terminal pair that starts at eleccmdpos2.
       if (D.drive2___==12 && D.drive2elecmecsymbol___[0]==0x00)
         {
          double o=matrixin[D.eleccmdpos2___]-matrixin[D.eleccmdpos2___+1];
          D.visuelec22___=(matrixin[D.eleccmdpos2___]>=12)?1u:0u;
          D.visuelec32___=(matrixin[D.eleccmdpos2___+1]>=12)?1u:0u;
          if (D.yengine_e___==0)
           {
           if (Math.Abs(o)>=12) 
            {
             D.drive2elecmecvalue___=1;bool2=1;
            }
           else
            {
             D.drive2elecmecvalue___=0;
             if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
            }
           matrixout[D.eleccmdpos2___]=(matrixin[D.eleccmdpos2___]*9+matrixin[D.eleccmdpos2___+1])/10;
           matrixout[D.eleccmdpos2___+1]=(matrixin[D.eleccmdpos2___+1]*9+matrixin[D.eleccmdpos2___])/10;
           matrixwrite[D.eleccmdpos2___]=1;
           matrixwrite[D.eleccmdpos2___+1]=1;
           }
           else if (D.drive2elecmecvalue___==1)bool2=1;
           else if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
         }
       if (D.drive2___==7 || D.drive2___==9) 
        {
         if (matrixin[D.pneucmdpos2___]<D.seuilpneu2A___) 
          {
           D.drive2pneuvalue___=1;bool2=1;
          }
         else 
          {
           D.drive2pneuvalue___=0;
           if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
          }
        }
        
        
       // The outer slot driveb1 acts on side 1 like drive1. Its probe, like drive2's, runs only
       // for kind 14.
       i=0;
       if (D.driveb1___==14) 
         {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2bpos1x___,c2=D.mec2bpos1y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.driveb1___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,ASI_OBJPARAM_SPEED,ref o,ref ob))
                               {
                                if (D.driveb1___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
         }
       // Kind 12 is left out of this list because an outer slot's kind 12 is always read as a coil
       // below, whatever its symbol; this matches coil() in getconnexion___.
       if (D.driveb1___==4||D.driveb1___==13||D.driveb1___==11||D.driveb1___==5||D.driveb1___==14||D.driveb1___==15||D.driveb1___==16||D.driveb1___==8||D.driveb1___==9) 
        {
         D.quickreadb1___=0;
         if (D.driveb1elecmecsymbol___[0]!=0x00)  
           {int t_e=0;
            if (quickvarread(D.driveb1elecmecsymbol___,ref t_e)) 
             {D.quickreadb1___=1;D.driveb1elecmecvalue___=t_e;
             }
             }
           // For the outer slots the spring request is also held back while the last mouse event
           // is 2. After a press that mouseevent___ has just turned into a position, neither
           // request is raised, so that position stands.
           if (i!=0 || D.driveb1elecmecvalue___!=0) bool1=1;
           else if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18 || D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7&& D.lastevent___!=2) bool2=1;
        }
       if (D.driveb1___==3 || D.driveb1___==8 || D.driveb1___==6) 
        {
         if (matrixin[D.pneucmdposb1___]>=D.seuilpneu1B___) 
          {
           D.driveb1pneuvalue___=1;bool1=1;
          }
         else 
          {
           D.driveb1pneuvalue___=0;
           if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
          }
        }
       // Coil on driveb1: unlike drive1, a symbol does not turn this slot into a variable-driven
       // one.
       if (D.driveb1___==12)
        {
         double o=matrixin[D.eleccmdposb1___]-matrixin[D.eleccmdposb1___+1];
         D.visuelecb21___=(matrixin[D.eleccmdposb1___]>=12)?1u:0u;
         D.visuelecb31___=(matrixin[D.eleccmdposb1___+1]>=12)?1u:0u;
         if (D.yengine_e___==0)
          {
          if (Math.Abs(o)>=12) 
           {
             D.driveb1elecmecvalue___=1;bool1=1;
           }
         else
          {
           D.driveb1elecmecvalue___=0;
           if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
          }
         matrixout[D.eleccmdposb1___]=(matrixin[D.eleccmdposb1___]*9+matrixin[D.eleccmdposb1___+1])/10;
         matrixout[D.eleccmdposb1___+1]=(matrixin[D.eleccmdposb1___+1]*9+matrixin[D.eleccmdposb1___])/10;
         matrixwrite[D.eleccmdposb1___]=1;
         matrixwrite[D.eleccmdposb1___+1]=1;
         }
         else if (D.driveb1elecmecvalue___==1) bool1=1;
         else if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
        }  
      if (D.driveb1___==7 || D.driveb1___==9) 
        {
        if (matrixin[D.pneucmdposb1___]<D.seuilpneu1B___) 
         {
          D.driveb1pneuvalue___=1;bool1=1;
         }
         else 
         {
          D.driveb1pneuvalue___=0;
          if (D.driveb2___==1 || D.drive2___==1||D.driveb2___==18|| D.drive2___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool2=1;
         }
       }   
       
       // driveb2 acts on side 2 like drive2, with a fresh i.
       i=0;
       if (D.driveb2___==14) 
         {lorvenor.asi.Rect r=new lorvenor.asi.Rect();int c1=D.mec2bpos2x___,c2=D.mec2bpos2y___;r.left=c1-6;r.top=c2-6;r.right=c1+6;r.bottom=c2+6;
                           uint iMecCon=0;
                            if (ismecconnexiontrue___(ref r,D.num___,ref iMecCon))
                             {
                              object o=0;bool ob=false;
                              i=0;
                              if (D.driveb2___==14) 
                               {
                                i=1;
                               }
                              else if (getsonparameter___(iMecCon,ASI_OBJPARAM_SPEED,ref o,ref ob))
                               {
                                if (D.driveb2___==15)
                                 {
                                  if (ob)
                                    if ((int)o>0) i=1;
                                 }
                                else if (ob)
                                 {
                                  if ((int)o<0) i=1;
                                 }
                               }
                             }
          }
       if (D.driveb2___==4 ||D.driveb2___==11||D.driveb2___==13||D.driveb2___==5||D.driveb2___==14||D.driveb2___==15||D.driveb2___==16||D.driveb2___==8||D.driveb2___==9) 
         {
          D.quickreadb2___=0;
          if (D.driveb2elecmecsymbol___[0]!=0x00)  
            {int t_e=0;
              if (quickvarread(D.driveb2elecmecsymbol___,ref t_e)) 
                {D.quickreadb2___=1;D.driveb2elecmecvalue___=t_e;
                }
                }
             if (i!=0 || D.driveb2elecmecvalue___!=0) bool2=1;
             else if (D.driveb1___==1 || D.drive1___==1||D.driveb1___==18 || D.drive1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7&& D.lastevent___!=2) bool1=1;
         }
       if (D.driveb2___==3 || D.driveb2___==6 || D.driveb2___==8) 
        {
         if (matrixin[D.pneucmdposb2___]>=D.seuilpneu2B___) 
          {
           D.driveb2pneuvalue___=1;bool2=1;
          }
         else 
          {
           D.driveb2pneuvalue___=0;
           if (D.driveb1___==1 || D.drive1___==1||D.driveb1___==18 || D.drive1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7)bool1=1;
          }
        }
       // Coil on driveb2, read whatever its symbol, as for driveb1.
       if (D.driveb2___==12)
        {
         double o=matrixin[D.eleccmdposb2___]-matrixin[D.eleccmdposb2___+1];
         D.visuelecb22___=(matrixin[D.eleccmdposb2___]>=12)?1u:0u;
         D.visuelecb32___=(matrixin[D.eleccmdposb2___+1]>=12)?1u:0u;
         if (D.yengine_e___==0)
          {
          if (Math.Abs(o)>=12) 
           {
             D.driveb2elecmecvalue___=1;bool2=1;
           }
          else
           {
            D.driveb2elecmecvalue___=0;
            if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
           }
          matrixout[D.eleccmdposb2___]=(matrixin[D.eleccmdposb2___]*9+matrixin[D.eleccmdposb2___+1])/10;
          matrixout[D.eleccmdposb2___+1]=(matrixin[D.eleccmdposb2___+1]*9+matrixin[D.eleccmdposb2___])/10;
          matrixwrite[D.eleccmdposb2___]=1;
          matrixwrite[D.eleccmdposb2___+1]=1;
          }
          else if (D.driveb2elecmecvalue___==1)bool2=1;
          else if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
        }  
      if (D.driveb2___==7 || D.driveb2___==9) 
        {
        if (matrixin[D.pneucmdposb2___]<D.seuilpneu2B___) 
         {
          D.driveb2pneuvalue___=1;bool2=1;
         }
         else 
         {
          D.driveb2pneuvalue___=0;
          if (D.driveb1___==1 || D.drive1___==1||D.driveb1___==18 || D.drive1___==18) if (D.model___!=1 && D.model___!=4 && D.model___!=6 && D.model___!=8 && D.model___!=7) bool1=1;
         }
       }   
       
      // Two-position models: a request from one side only moves etat___, while both or neither
      // leave it, so the valve holds its last position when nothing drives it.
      if (D.model___==2 || D.model___==0 || D.model___==3 || D.model___==5)    
       {
       if (bool1!=0 && bool2==0) D.etat___=1u;
       if (bool2!=0 && bool1==0) D.etat___=0u;
       }
      // Three- and four-position models also return to the centre (2) when nothing is requested.
      // This happens only from a side whose own drives include no push button 2 or 19, and only if
      // no slot on either side is kind 10 or lever 17. Example: model 4 with coils on drive1 and
      // drive2, at etat 1; once both coils are released, etat becomes 2.
      if (D.model___==1 || D.model___==4 || D.model___==6 || D.model___==8 || D.model___==7)
        {
          if (bool1!=0 && bool2==0) D.etat___=1u;
          if (bool2!=0 && bool1==0) D.etat___=0u;
          if (bool1==0 && bool2==0)
           {
            if (D.drive1___!=19 && D.driveb1___!=19 && D.drive1___!=2 && D.driveb1___!=2 && D.drive1___!=10 && D.driveb1___!=10 && D.drive2___!=10 && D.driveb2___!=10 && D.drive1___!=17 && D.driveb1___!=17 && D.drive2___!=17 && D.driveb2___!=17 && D.etat___==1) D.etat___=2u;
            if (D.drive2___!=19 && D.driveb2___!=19 && D.drive2___!=2 && D.driveb2___!=2 && D.drive2___!=10 && D.driveb2___!=10 && D.drive1___!=10 && D.driveb1___!=10 && D.drive2___!=17 && D.driveb2___!=17 && D.drive1___!=17 && D.driveb1___!=17 && D.etat___==0) D.etat___=2u;
           }     
        }
     }
    // Port lamps: port k lights while matrixin[k] is at least 800. Only the flags for ports the
    // model has are refreshed (model 2 touches visuetat1 and 2); the others keep their old values,
    // which visudraw___ never reads.
    if (D.proportionnal___!=2)
     {
     if (matrixin[0]>=800) D.visuetat1___= 1;else D.visuetat1___=0;
     if (matrixin[1]>=800) D.visuetat2___= 1;else D.visuetat2___=0; 
     if (D.model___==0 || D.model___==1 || D.model___==3 || D.model___==4 || D.model___==5 || D.model___==6 || D.model___==8 || D.model___==7) 
       if (matrixin[2]>=800) D.visuetat3___= 1;else D.visuetat3___=0;  
     if (D.model___==3 || D.model___==4 || D.model___==5 || D.model___==6 || D.model___==8 || D.model___==7)  
      if (matrixin[3]>=800) D.visuetat4___= 1;else D.visuetat4___=0;   
     if (D.model___==5 || D.model___==6 || D.model___==8 || D.model___==7)  
      if (matrixin[4]>=800) D.visuetat5___= 1;else D.visuetat5___=0;    
      if (D.model___==7)  
      if (matrixin[5]>=800) D.visuetat6___= 1;else D.visuetat6___=0;    
     }
       // While 0x50000021 is 2 the passages are those of the position forced by 0x50000022.
       uint etat0=D.etat___;if (D.forcemode___==2) D.etat___=forcedetat();
       // The position type sent for each state follows the same mapping as valveof, so the drawn
       // squares match what is reported here.
       switch (D.model___)
         {
          // Model 2 has two ports; any non-zero state uses valve1 and etat 0 uses valve2. Its
          // helper also applies that side's opening percentage and records whether the position
          // passes.
          case 2:if (D.etat___!=0) runvalve2con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___,ref D.internaletat1___,D.openprc1___);
                 else runvalve2con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___,ref D.internaletat2___,D.openprc2___);
                 break;
          case 0:if (D.etat___!=0) runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                 else runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                 break; 
          // Model 1 maps etat 0, 1 and 2 to valve2, valve1 and valve3. A state outside these cases
          // calls no helper.
          case 1:switch (D.etat___)
                 {
                                case 0:runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve3con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;
          case 3:if (D.etat___!=0) runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                 else runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                 break;
          case 4:switch (D.etat___)
                 {
                                case 0:runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve4con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;
          case 5:if (D.etat___!=0) runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                 else runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                 break;
          case 6:switch (D.etat___)
                 {
                                case 0:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;
          // Model 8 has four positions: etat 0 uses valve4, and 1, 2 and 3 use valve1, valve2 and
          // valve3. forcedetat leaves the forced position unmapped for it because npos() is 4.
          case 8:switch (D.etat___)
                 {
                                case 0:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve4___);
                                     break;
                                case 1:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;   
                                case 3:runvalve5con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;  
          case 7:switch (D.etat___)
                 {
                                case 0:runvalve6con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve2___);
                                     break;
                                case 1:runvalve6con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve1___);
                                     break; 
                                case 2:runvalve6con___(iEllapsed,ref matrixin,ref matrixout,ref matrixwrite,(int)D.valve3___);
                                     break;    
                  }
                  break;    
          default:break;            
         }
       // Restoring the saved state keeps a forced position limited to this call's passages;
       // afterrun___ and visudraw___ see the unforced one.
       D.etat___=etat0;
     }
   /// <summary>
   /// Resets the run state and picks the starting position from the model and its springs. Three-
   /// and four-position models start at the centre. Two-position ones start at etat 1 with a spring
   /// on side 1 and at etat 0 with a spring on side 2; the second test wins if both sides have one.
   /// </summary>
   public override void init___()
     {int i;
      D.pleaseredraw___ |=1;
      for (i=0;i<16;i++) D.rs___[i]=0;
      D.yengine_e___ = 0;
      D.yengine___ = 0;
      D.lastevent___=-1;
      D.lastetat___=0;
      D.etat___=0;
      D.internaletat1___=0;
      D.internaletat2___=0;
      if (D.model___==1 || D.model___==4 || D.model___==6 || D.model___==8 || D.model___==7) D.etat___=2;
      if ((D.model___==2) || (D.model___==0) ||(D.model___==3) || (D.model___==5))
        {
         if (D.drive1___==1 || D.driveb1___==1||D.drive1___==18 || D.driveb1___==18) D.etat___=1;
         if (D.drive2___==1 || D.driveb2___==1||D.drive2___==18 || D.driveb2___==18) D.etat___=0;
        }
      // The width keeps 50 on each side for the drives and splits the rest evenly among the
      // squares. Model 2 gives (180-100)/2 = 40 per square, models 1 and 4 give (250-100)/3 = 50
      // and model 8 gives (340-100)/4 = 60. Each is wide enough for the largest port offset of its
      // port count (20, 40 or 50).
      if (D.model___==2) {D.largeur___=180;D.hauteur___=60;}
      if (D.model___==0 || D.model___==3) {D.largeur___=200;D.hauteur___=60;}
      if (D.model___==1 || D.model___==4) {D.largeur___=250;D.hauteur___=60;}
      if (D.model___==5) {D.largeur___=220;D.hauteur___=60;}
      if (D.model___==6) {D.largeur___=280;D.hauteur___=60;}
      if (D.model___==8) {D.largeur___=340;D.hauteur___=60;}
      if (D.model___==7) {D.largeur___=280;D.hauteur___=60;}
      // _lastetat 0xFFFFFFFF and _lastpetat -1 match no real state, so the next afterrun___ always
      // redraws and calls setydynmodified().
      D.flux___=0;_lastetat=0xFFFFFFFF;_lastpetat=-1;
     }   
   // Ports, in connection-point order (matrixin[0..n-1]), by number of ports n:
   //   2: P A    3: P T A    4: P T A B    5: P R A B S (R and S are the two exhausts)    6: P T A B C D
   // Each is drawn on the rest square, at |portdx| from its left edge: below it when portdx > 0,
   // above it otherwise.
   static readonly string[] portnames={"","","PA","PTA","PTAB","PRABS","PTABCD"};
   /// <summary>
   /// Example: with three ports on a square whose left edge is at 100, P sits at x 110 below, T at
   /// 140 below and A at 110 above.
   /// </summary>
   static readonly int[][] portdx={null,null,new int[]{20,-20},new int[]{10,40,-10},new int[]{10,40,-10,-40},new int[]{30,10,-20,-40,50},new int[]{10,30,-10,-30,-50,50}};
   // Position types, one table per number of ports and one entry per picture of the panel's strip
   // (8, 9, 19, 11 and 8 pictures). Each entry lists groups of ports joined together, separated by
   // commas; a port named in no group is closed. "PA,BT" joins P with A and B with T; "ATB" joins A,
   // T and B. Where the strip holds more pictures than there are distinct passages, the extra ones
   // repeat the common positions.
   static readonly string[][] passtypes={null,null,
     new string[]{"PA","","PA","","PA","","PA",""},
     new string[]{"PA","AT","","PT","PTA","PA","AT","","PTA"},
     new string[]{"","PATB","ATB","PT","PAB","PB,AT","AT","BT","PA,BT","PA","PB","AB","PT,AB","PTA","PTB","PA,BT","PB,AT","PA,BT","PB,AT"},
     new string[]{"","PA,BS","PB,AR","AR,BS","PAB","RAPBS","PA","PB","AR","BS","RPS"},
     new string[]{"PC","PA,BT","PB,AT","","PC,ATB","PA,BD","PB,AD","PTABCD"}};
   // Per model (ASI_VALVE_*): number of ports, number of positions, and the position types the
   // panel gives a newly chosen model (valve1..valve4).
   static readonly int[] nportsof={3,3,2,4,4,5,5,6,5};
   static readonly int[] nposof={2,3,2,2,3,2,3,3,4};
   /// <summary>
   /// Model 4's {8,5,0,0} picks from the four-port table "PA,BT" for valve1, "PB,AT" for valve2 and
   /// the closed "" for valve3. Model 8's {1,0,3,2} gives "PA,BS", "", "AR,BS" and "PB,AR".
   /// </summary>
   static readonly uint[][] deftypes={new uint[]{0,1,2,0},new uint[]{0,1,2,0},new uint[]{0,1,0,0},new uint[]{8,5,0,0},new uint[]{8,5,0,0},new uint[]{1,2,0,0},new uint[]{1,2,0,0},new uint[]{1,2,0,0},new uint[]{1,0,3,2}};
   /// <summary>
   /// The model for which init___ last sized the valve; setconf___ compares against it to decide
   /// whether to re-init.
   /// </summary>
   uint _lastmodel;

   /// <summary>
   /// The %9 keeps any model value inside the nine-entry tables.
   /// </summary>
   int nports() {return nportsof[D.model___%9];}
   int npos() {return nposof[D.model___%9];}
   // Squares are drawn left to right as etat 1 (side 1, next to drive1), then 2 and 3, and etat 0
   // (side 2) last; the ports sit on the second square (etat 0 for two positions, else etat 2).
   uint sqetat(int i) {return (i==0)?1u:(i==npos()-1)?0u:(uint)i+1;}
   // The position type of etat, as run___ picks it.
   uint valveof(uint etat)
     {
      // This mapping is the same one the switch in run___ uses, so each square shows what run___
      // would send for that state.
      if (D.model___==8) return (etat==0)?D.valve4___:(etat==1)?D.valve1___:(etat==2)?D.valve2___:D.valve3___;
      if (npos()==2) return (etat!=0)?D.valve1___:D.valve2___;
      return (etat==0)?D.valve2___:(etat==1)?D.valve1___:D.valve3___;
     }
   // The sweep forces positions 0, 1, 2 in the order of the opening (asi.calcpropvalve): for three
   // positions 1 is the centre (etat 2) and 2 is side 1.
   uint forcedetat() {uint p=(uint)D.forcepos___;return (npos()==3 && p!=0)?3u-p:p;}
   // Joined ports as pairs (a,b), a being the port that reports the passage.
   List<int> edges(int n,uint valve)
     {List<int> r=new List<int>();
      // A position type beyond the model's table gives no pairs, so that position draws and runs
      // as fully closed. For four ports, "PA,BT" splits into "PA" and "BT" and gives pairs (0,2)
      // and (3,1). "ATB" chains to (2,1),(1,3), and an empty type gives no pair.
      if (valve>=passtypes[n].Length) return r;
      foreach (string g in passtypes[n][valve].Split(','))
        for (int j=0;j+1<g.Length;j++) {r.Add(portnames[n].IndexOf(g[j]));r.Add(portnames[n].IndexOf(g[j+1]));}
      return r;
     }
   // Reports the passages of a position: matrixwrite[a]=2 and matrixout[a]=b for each joined pair;
   // every other port is closed.
   bool passages(int n,int valve,ref double[] matrixout,ref int[] matrixwrite)
     {
      // All n ports are first marked as not written, so a port that is in no pair reports nothing
      // this call. In a chain such as A-T-B the middle port reports only its later partner, B.
      // matrixout[a] holds the partner's index as a double.
      for (int k=0;k<n;k++) matrixwrite[k]=0;
      List<int> e=edges(n,(uint)valve);
      for (int k=0;k<e.Count;k+=2) {matrixwrite[e[k]]=2;matrixout[e[k]]=e[k+1];}
      // True when at least one pair exists; only the two-port helper uses the result.
      return e.Count>0;
     }
   // internaletat tells whether the position passes; a position opened at 0 % passes nothing.
   void runvalve2con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve,ref int internaletat,double openprc)
     {internaletat=passages(2,valve,ref matrixout,ref matrixwrite)?1:0;
      // An opening of 0 or less clears both write flags after passages() has set them, which
      // closes the position whatever its type.
      if (openprc<=0) {internaletat=0;matrixwrite[0]=0;matrixwrite[1]=0;}
     }
   /// <summary>
   /// The helpers for three to six ports differ only in the port count they pass on.
   /// </summary>
   void runvalve3con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {passages(3,valve,ref matrixout,ref matrixwrite);}
   void runvalve4con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {passages(4,valve,ref matrixout,ref matrixwrite);}
   void runvalve5con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {passages(5,valve,ref matrixout,ref matrixwrite);}
   void runvalve6con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {passages(6,valve,ref matrixout,ref matrixwrite);}

   // Drive slots: 0 drive1, 1 driveb1 (side 1, left), 2 drive2, 3 driveb2 (side 2, right). Each
   // has a 20x20 box at y 20..40; drive1 and drive2 next to the squares, b1 and b2 outside them.
   uint drive(int s) {return (s==0)?D.drive1___:(s==1)?D.driveb1___:(s==2)?D.drive2___:D.driveb2___;}
   char[] symbol(int s) {return (s==0)?D.drive1elecmecsymbol___:(s==1)?D.driveb1elecmecsymbol___:(s==2)?D.drive2elecmecsymbol___:D.driveb2elecmecsymbol___;}
   /// <summary>
   /// With width 250, driveb1's box starts at 10 and drive1's at 30, touching the first square at
   /// 50. drive2's starts at 200, at the last square's right edge, and driveb2's at 220.
   /// </summary>
   int slotx(int s) {int L=(int)D.largeur___;return (s==0)?30:(s==1)?10:(s==2)?L-50:L-30;}
   // Coil terminals are read only for kind 12, and for drive1/drive2 only without a symbol.
   bool coil(int s) {return drive(s)==12 && ((s&1)!=0 || symbol(s)[0]==0x00);}
   // Pilot kinds read pneucmdpos: pneumatic 3, 7, 8, 9 and hydraulic 6.
   bool pilot(int s) {uint k=drive(s);return k==3||k==6||k==7||k==8||k==9;}
   /// <summary>
   /// These hand kinds get mouse zones and the rest rule in mouseevent___; 2, 17 and 19 also block
   /// the centre return in run___.
   /// </summary>
   bool hand(int s) {uint k=drive(s);return k==2||k==17||k==19;}
   /// <summary>
   /// Spring kinds, which the return requests in run___, init___ and the mouse rest rule look for.
   /// </summary>
   bool spring(int s) {uint k=drive(s);return k==1||k==18;}
   // Coil terminals: above the box for inner slots, below it for outer ones. Pilot point: below
   // an inner box, at the outer edge for an outer one.
   void coilpoints(int s,out int x1,out int x2,out int y) {x1=slotx(s);x2=x1+20;y=((s&1)!=0)?60:0;}
   /// <summary>
   /// With width 250 the pilot points are drive1 (40,60), driveb1 (0,30), drive2 (210,60) and
   /// driveb2 (250,30).
   /// </summary>
   void pilotpoint(int s,out int x,out int y) {if ((s&1)==0) {x=slotx(s)+10;y=60;} else {x=(s==1)?0:(int)D.largeur___;y=30;}}
   /// <summary>
   /// x is measured from a square's left edge xs; getconnexion___ and draw___ pass the second
   /// square, 50 plus the square width.
   /// </summary>
   int portx(int i,int xs) {return xs+Math.Abs(portdx[nports()][i]);}
   /// <summary>
   /// Edge values 60 and 0 are the connection points on the outline; 50 and 10 are where a lead
   /// meets the square.
   /// </summary>
   int porty(int i,bool edge) {return (portdx[nports()][i]>0)?(edge?60:50):(edge?0:10);}

   /// <summary>
   /// Hydraulic ports first (type 3), then per drive slot two electric terminals (type 2) for a
   /// coil or one pilot point (type 1, or 3 for a hydraulic pilot); the slot's indices go to
   /// eleccmdpos*/pneucmdpos*, its mechanical probe anchor (box centre) to mec2*pos*.
   /// </summary>
   public override void getconnexion___(ref int[] nconnexion,ref int[] connexiontype,ref decimal[] connexionsx,ref decimal[] connexionsy)
     {
      // Indices are handed out in order: ports 0..n-1, then, for each slot 0..3, two for a coil or
      // one for a pilot. With the defaults (model 4, coils on drive1 and drive2), the ports are
      // 0..3, drive1's terminals 4 and 5 and drive2's 6 and 7, and nconnexion becomes 8.
      int n=nports(),k=0,x,x2,y,s,sw=((int)D.largeur___-100)/npos();
      // Slots without a coil or pilot leave 0 in e and p, so their stored index points at port 0;
      // run___ reads these indices only for coil and pilot kinds.
      int[] e=new int[4],p=new int[4];
      for (;k<n;k++) {connexiontype[k]=3;connexionsx[k]=portx(k,50+sw);connexionsy[k]=porty(k,true);}
      for (s=0;s<4;s++)
        {
         if (coil(s))
           {coilpoints(s,out x,out x2,out y);e[s]=k;
            connexiontype[k]=2;connexionsx[k]=x;connexionsy[k++]=y;
            connexiontype[k]=2;connexionsx[k]=x2;connexionsy[k++]=y;}
         else if (pilot(s))
           {pilotpoint(s,out x,out y);p[s]=k;
            // A hydraulic pilot (6) takes the ports' connection type 3; the other pilots take type
            // 1.
            connexiontype[k]=(drive(s)==6)?3:1;connexionsx[k]=x;connexionsy[k++]=y;}
        }
      D.eleccmdpos1___=e[0];D.eleccmdposb1___=e[1];D.eleccmdpos2___=e[2];D.eleccmdposb2___=e[3];
      D.pneucmdpos1___=p[0];D.pneucmdposb1___=p[1];D.pneucmdpos2___=p[2];D.pneucmdposb2___=p[3];
      // The probe anchors are the box centres at y 30; run___ builds its ±6 probe square around
      // them.
      D.mec2apos1x___=slotx(0)+10;D.mec2bpos1x___=slotx(1)+10;D.mec2apos2x___=slotx(2)+10;D.mec2bpos2x___=slotx(3)+10;
      D.mec2apos1y___=D.mec2bpos1y___=D.mec2apos2y___=D.mec2bpos2y___=30;
      nconnexion[0]=k;
     }

   void line(int rotation,int x1,int y1,int x2,int y2) {MoveToEx_(rotation,x1,y1,null);LineTo_(rotation,x2,y2);}

   /// <summary>
   /// One square per position with its passages (closed ports as short stops), the ports on the
   /// rest square, and the drives on each side.
   /// </summary>
   public override void draw___(lorvenor.asi.gdiobj staticpen,lorvenor.asi.gdiobj mobilpen,lorvenor.asi.gdiobj connexionpen,int rotation)
     {
      // Clearing bit 0 acknowledges the static redraw request that init___, dllinit___,
      // afterloadinit___ and setconf___ raise.
      D.pleaseredraw___&=0xFE;
      int n=nports(),np=npos(),sw=((int)D.largeur___-100)/np,i,k,s;
      SelectObject(GetStockObject(NULL_BRUSH));
      SelectObject(mobilpen);
      for (i=0;i<np;i++)
        {
         // Squares follow sqetat(i), so each one shows the type valveof gives for its state.
         int xs=50+i*sw;
         Rectangle_(rotation,xs,10,xs+sw,50);
         List<int> e=edges(n,valveof(sqetat(i)));
         for (k=0;k<e.Count;k+=2)
           {
            int xa=portx(e[k],xs),ya=porty(e[k],false),xb=portx(e[k+1],xs),yb=porty(e[k+1],false);
            // Ports on opposite edges are joined by a straight line. Two ports on the same edge
            // are joined by a U that runs inward to y 40 (bottom) or 20 (top); P and T, both at
            // the bottom of a three-port square, meet at y 40.
            if (ya!=yb) line(rotation,xa,ya,xb,yb);
            else {int ym=(ya==50)?40:20;MoveToEx_(rotation,xa,ya,null);LineTo_(rotation,xa,ym);LineTo_(rotation,xb,ym);LineTo_(rotation,xb,yb);}
           }
         // A port in no pair gets a stub 5 units into the square, ending in an 8-unit bar.
         for (k=0;k<n;k++)
           if (!e.Contains(k))
             {int x=portx(k,xs),y=porty(k,false),yt=(y==50)?45:15;line(rotation,x,y,x,yt);line(rotation,x-4,yt,x+4,yt);}
        }
      SelectObject(staticpen);
      // The leads from the square to the connection points are drawn once, on the second square,
      // where getconnexion___ placed the ports.
      for (k=0;k<n;k++) line(rotation,portx(k,50+sw),porty(k,false),portx(k,50+sw),porty(k,true));
      for (s=0;s<4;s++) drawdrive(rotation,s);
     }

   // Spring: zigzag; push buttons 2/19: plunger; lever 17: handle; pilots: triangle (filled for
   // hydraulic 6) and its pilot line; electric kinds: box with a diagonal, coil leads for kind 12;
   // mechanical 5/14-16: roller; button 10: small box. The symbol, if any, is written above.
   void drawdrive(int rotation,int s)
     {
      uint k=drive(s);
      // Kind 0 is an empty slot and draws nothing.
      if (k==0) return;
      // xi is the box edge facing the squares and dir points away from them, so each symbol is
      // drawn outward across its 20-unit box.
      int x=slotx(s),dir=(s<2)?-1:1,xi=(s<2)?x+20:x,x1,x2,y;
      if (k==1||k==18)
        {MoveToEx_(rotation,xi,30,null);for (int j=1;j<=5;j++) LineTo_(rotation,xi+dir*4*j,(j==5)?30:(j%2!=0)?22:38);
         if (k==18) line(rotation,x,40,x+20,20);}
      if (k==2||k==19) {line(rotation,xi,30,xi+dir*14,30);line(rotation,xi+dir*14,22,xi+dir*14,38);if (k==19) line(rotation,xi+dir*18,22,xi+dir*18,38);}
      if (k==17) {MoveToEx_(rotation,xi,30,null);LineTo_(rotation,xi+dir*10,30);LineTo_(rotation,xi+dir*18,20);}
      if (k==3||k==6||k==7)
        {decimal[,] t={{xi,30},{xi+dir*10,24},{xi+dir*10,36}};
         // The brush is set back to NULL_BRUSH so the rectangles and ellipses that follow stay
         // hollow.
         SelectObject(GetStockObject(k==6?BLACK_BRUSH:NULL_BRUSH));Polygon_(rotation,t,3);SelectObject(GetStockObject(NULL_BRUSH));
         if (k==7) Ellipse_(rotation,xi+dir*10-(dir<0?6:0),27,xi+dir*10+(dir>0?6:0),33);}
      if (k==4||k==8||k==9||k==11||k==12||k==13) {Rectangle_(rotation,x,20,x+20,40);line(rotation,x,40,x+20,20);}
      if (k==5||k==14||k==15||k==16) {line(rotation,xi,30,xi+dir*8,30);Ellipse_(rotation,xi+dir*8-(dir<0?12:0),24,xi+dir*8+(dir>0?12:0),36);}
      if (k==10) Rectangle_(rotation,x+4,24,x+16,36);
      // Coil leads run from the box side nearest each terminal (top 20 or bottom 40) to the
      // terminal at y 0 or 60.
      if (coil(s)) {coilpoints(s,out x1,out x2,out y);line(rotation,x1,(y==0)?20:40,x1,y);line(rotation,x2,(y==0)?20:40,x2,y);}
      // Inner pilots drop a line from the box bottom to y 60. Outer ones run along y 30 from the
      // pilot point on the outline to the box's outer edge.
      if (pilot(s)) {pilotpoint(s,out x1,out y);if (y==60) line(rotation,x1,40,x1,60);else line(rotation,x1,30,(s==1)?x:x+20,30);}
      char[] sym=symbol(s);
      if (sym[0]!=0x00)
        {lorvenor.asi.Rect r=new lorvenor.asi.Rect();r.left=x-10;r.right=x+30;r.top=((s&1)!=0)?65:-15;r.bottom=r.top+10;
         SetBkMode(TRANSPARENT);DrawText_(rotation,tostr(sym),sym.Length,ref r,DT_CENTER|DT_VCENTER|DT_SINGLELINE|DT_NOCLIP);}
     }

   /// <summary>
   /// Run view: the active position's square is framed with the true pen, the others with the
   /// false pen; ports and drives take the true pen while pressurised or active.
   /// </summary>
   public override void visudraw___(lorvenor.asi.gdiobj truepen,lorvenor.asi.gdiobj falsepen,lorvenor.asi.gdiobj unknowpen,int rotation)
     {
      // Clearing bit 1 acknowledges the run-view redraw request.
      D.pleaseredraw___&=0xFD;
      int n=nports(),np=npos(),sw=((int)D.largeur___-100)/np,i,s;
      int[] v={D.visuetat1___,D.visuetat2___,D.visuetat3___,D.visuetat4___,D.visuetat5___,D.visuetat6___};
      int[] a={D.drive1elecmecvalue___|D.drive1pneuvalue___,D.driveb1elecmecvalue___|D.driveb1pneuvalue___,D.drive2elecmecvalue___|D.drive2pneuvalue___,D.driveb2elecmecvalue___|D.driveb2pneuvalue___};
      SelectObject(GetStockObject(NULL_BRUSH));
      // Frames are inset 2 units inside each square, over the static outline.
      for (i=0;i<np;i++) {SelectObject((sqetat(i)==D.etat___)?truepen:falsepen);Rectangle_(rotation,50+i*sw+2,12,50+(i+1)*sw-2,48);}
      for (i=0;i<n;i++) {SelectObject((v[i]!=0)?truepen:falsepen);line(rotation,portx(i,50+sw),porty(i,false),portx(i,50+sw),porty(i,true));}
      // A drive lights when its electric or pilot value is non-zero; a mechanical probe result
      // alone does not light it.
      for (s=0;s<4;s++) if (drive(s)!=0) {SelectObject((a[s]!=0)?truepen:falsepen);Rectangle_(rotation,slotx(s)+2,22,slotx(s)+18,38);}
     }

   // A change of position or of the lit ports redraws the run view; a change of position also asks
   // the engine for a new init, since the passages are sent only then.
   public override void afterrun___()
     {
      // p packs the six port lamps into bits 0..5 and the OR of the four electric values into bit
      // 6, so one comparison notices a change in any of them. Pilot values are not part of it.
      int p=D.visuetat1___|D.visuetat2___<<1|D.visuetat3___<<2|D.visuetat4___<<3|D.visuetat5___<<4|D.visuetat6___<<5|(D.drive1elecmecvalue___|D.driveb1elecmecvalue___|D.drive2elecmecvalue___|D.driveb2elecmecvalue___)<<6;
      if (D.etat___!=_lastetat) setydynmodified();
      // 15 raises all four redraw bits; draw___ and visudraw___ clear bits 0 and 1.
      if (D.etat___!=_lastetat || p!=_lastpetat) {D.pleaseredraw___|=15;_lastetat=D.etat___;_lastpetat=p;}
     }

   /// <summary>
   /// num___ is this object's index in the host's list; run___ passes it to the mechanical probe.
   /// </summary>
   public override void initvd___() {D.num___=(uint)gasi.asiobjs.IndexOf(this);}

   /// <summary>
   /// A known id answers 1 and sets value; an unknown id answers 0 and leaves value untouched. Id 3
   /// always answers 0.
   /// </summary>
   public override int getproperties___(int propertie,ref object value)
     {
      switch (propertie)
        {
         case 0: value=D.largeur___;return 1;
         case 1: value=D.hauteur___;return 1;
         case 2: value=D.selectionne___;return 1;
         case 3: value=0;return 1;
         case 4: value=D.rotation___;return 1;
         case 5: value=D.posx___;return 1;
         case 6: value=D.posy___;return 1;
         case 7: value=D.ref___;return 1;
         case 8: value=D.desi___;return 1;
         case 9: value=D.fourni___;return 1;
         case 0x4FFFFFFF: value=D.pleaseredraw___;return 1;
         case 0x66778899: value=0xC0000007u;return 1;
         case 0x50000025: value=(int)D.model___;return 1;
         case 0x50000026: value=D.proportionnal___;return 1;
         case 0x50000028: value=D.opening___;return 1;
        }
      return 0;
     }

   /// <summary>
   /// Values are unboxed with (int) casts, so each has to arrive boxed as int (char[] for ids 7 to
   /// 9); any other boxed type throws InvalidCastException. Ids 0x50000021 and 0x50000022 set the
   /// force mode and position that run___ and forcedetat read.
   /// </summary>
   public override int setproperties___(int propertie,object value)
     {
      switch (propertie)
        {
         case 2: D.selectionne___=(uint)(int)value;return 1;
         case 4: D.rotation___=(int)value;return 1;
         case 5: D.posx___=(int)value;return 1;
         case 6: D.posy___=(int)value;return 1;
         case 7: D.ref___=(char[])value;return 1;
         case 8: D.desi___=(char[])value;return 1;
         case 9: D.fourni___=(char[])value;return 1;
         case 0x4FFFFFFF: D.pleaseredraw___=(int)value;return 1;
         case 0x50000021: D.forcemode___=(int)value;return 1;
         case 0x50000022: D.forcepos___=(int)value;return 1;
        }
      return 0;
     }

   /// <summary>
   /// One zone over each hand drive (push buttons 2 and 19, lever 17), its id the slot + 1.
   /// </summary>
   public override void getactionzones___(int rotation,ref decimal[] nactionzones,ref int[] rect,ref int[] id)
     {
      // Zones are packed four ints each (left, top, right, bottom before rotation), and t counts
      // them. Ids therefore follow the slots, not the zone order: a button on drive1 and a lever
      // on drive2 give ids 1 and 3 in zones 0 and 1.
      int t=0;
      for (int s=0;s<4;s++)
        if (hand(s))
          {rect[t*4]=slotx(s);rect[t*4+1]=20;rect[t*4+2]=slotx(s)+20;rect[t*4+3]=40;
           rotaterect_(rotation,ref rect[t*4],ref rect[t*4+1],ref rect[t*4+2],ref rect[t*4+3]);
           id[t++]=s+1;}
      nactionzones[0]=t;
     }

   /// <summary>
   /// A left press on a hand drive moves the spool to that side. Releasing a push button (2), or a
   /// right press on any hand drive, sends it back to rest: the centre for three or more positions,
   /// else the side of a spring on the other side (no spring: it stays).
   /// </summary>
   public override void mouseevent___(int _event,int zone)
     {
      // Zone ids are slot + 1, as getactionzones___ hands them out; anything outside 1..4 is
      // ignored.
      int s=zone-1;
      if (s<0 || s>3) return;
      // lastevent___ is kept for run___, where 2 holds back the spring request from the outer
      // slots.
      D.lastevent___=_event;
      // Event 2 moves to the slot's side: left slots to etat 1, right slots to etat 0.
      if (_event==2) D.etat___=(s<2)?1u:0u;
      else if ((_event==1 && drive(s)==2) || _event==4)
        {
         // o is the first slot on the opposite side (2 for a left slot, 0 for a right one).
         // Example: model 3 with a push button on drive1 and a spring on drive2. A press gives
         // etat 1; the release finds spring(2) and gives etat 0.
         int o=(s<2)?2:0;
         if (npos()>2) D.etat___=2;
         else if (spring(o) || spring(o+1)) D.etat___=(s<2)?0u:1u;
        }
     }

   /// <summary>
   /// Sets a default valve and allocates an unmanaged block of Marshal.SizeOf(datas) bytes, which
   /// validatedata___ later copies to and from and which is returned to the host. The symbol and
   /// text arrays and rs___ get 512 and 16 elements, matching their SizeConst.
   /// </summary>
   public override IntPtr dllinit___(lorvenor.asi asi,ref uint datasize)
     {
      D.pleaseredraw___|=1;
      gasi=asi;
      // A 4/3 valve, P->A B->T on side 1, P->B A->T on side 2, closed centre, a coil on each side.
      D.model___=4;D.valve1___=8;D.valve2___=5;D.valve3___=0;D.valve4___=0;
      D.drive1___=12;D.drive2___=12;
      D.largeur___=250;D.hauteur___=60;
      D.openprc1___=100;D.openprc2___=100;
      // Pilot thresholds start at 800, the same level the port lamps use.
      D.seuilpneu1A___=D.seuilpneu2A___=D.seuilpneu1B___=D.seuilpneu2B___=800;
      _lastmodel=D.model___;
      datasize=(uint)Marshal.SizeOf<datas>(D);
      IntPtr ptr=Marshal.AllocHGlobal((int)datasize);
      Marshal.StructureToPtr<datas>(D,ptr,false);
      D.drive1elecmecsymbol___=new char[512];
      D.drive2elecmecsymbol___=new char[512];
      D.driveb1elecmecsymbol___=new char[512];
      D.driveb2elecmecsymbol___=new char[512];
      D.desi___=new char[512];
      D.ref___=new char[512];
      D.fourni___=new char[512];
      D.rs___=new int[16];
      acodata=ptr;
      return ptr;
     }

   /// <summary>
   /// read true copies D into the unmanaged block and false copies the block back into D. Both
   /// directions depend on D's arrays having their SizeConst lengths.
   /// </summary>
   public override void validatedata___(bool read)
     {
      if (read) Marshal.StructureToPtr<datas>(D,acodata,false);
      else Marshal.PtrToStructure<datas>(acodata,D);
     }

   /// <summary>
   /// Syncing _lastmodel with the loaded model keeps the next setconf___ from re-running init___
   /// when the model has not changed.
   /// </summary>
   public override void afterloadinit___() {D.pleaseredraw___|=1;_lastmodel=D.model___;}

   /// <summary>
   /// The panel's model list shows the models in the order 2, 0, 1, 3..8.
   /// </summary>
   public override object getconf___(out uint model,out int nmodel)
     {
      // Models 0, 1 and 2 become panel entries 1, 2 and 0; models 3 to 8 keep their numbers.
      model=(D.model___<=2)?(D.model___+1)%3:D.model___;
      nmodel=9;
      return D;
     }

   /// <summary>
   /// A model number (0..8) chosen in the panel sets the model with the panel's starting position
   /// types. A model changed here or by the panel re-sizes the valve (init___) and answers 2.
   /// </summary>
   public override int setconf___(uint model,object P)
     {
      // A new model in range takes its starting position types from deftypes. A model already
      // changed directly in D skips this but still reaches the check below.
      if (model<9 && model!=D.model___)
        {D.model___=model;D.valve1___=deftypes[model][0];D.valve2___=deftypes[model][1];D.valve3___=deftypes[model][2];D.valve4___=deftypes[model][3];}
      // 0 means nothing was re-initialised; 2 follows a model change, after init___ has resized
      // the valve and all redraw bits are raised.
      if (D.model___==_lastmodel) return 0;
      _lastmodel=D.model___;
      init___();
      D.pleaseredraw___|=15;
      return 2;
     }

   /// <summary>
   /// Returns the same D object that run___ and the panel work on.
   /// </summary>
   public override object getD() {return D;}
     /// <summary>
    /// Field order, types and SizeConst values define the unmanaged block that dllinit___
    /// allocates and validatedata___ copies; the panel (asiproperties) edits these fields by name.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public class datas
    {
      // Keep all fields public !!!
      public int posx___;
      public int posy___;
      public int rotation___;
      public uint largeur___;
      public uint hauteur___;
      public uint selectionne___;
      /// <summary>
      /// Index 0..8 into the per-model tables; nportsof and nposof give its port and position
      /// counts.
      /// </summary>
      public uint model___;
      /// <summary>
      /// Position types, read as indices into passtypes for the model's port count; valveof sets
      /// which state uses which one.
      /// </summary>
      public uint valve1___;
      public uint valve2___;
      public uint valve3___;
      public uint valve4___;
      /// <summary>
      /// Drive kind per slot, with 0 meaning none; run___, drawdrive and the slot tests dispatch on
      /// these numbers.
      /// </summary>
      public uint drive1___;
      public uint drive2___;
      public uint driveb1___;
      public uint driveb2___;
      /// <summary>
      /// A name read through quickvarread for electric and mechanical kinds; a first char of 0
      /// means no symbol.
      /// </summary>
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] drive1elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] drive2elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] driveb1elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] driveb2elecmecsymbol___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] desi___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] ref___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
      public char[] fourni___;
      /// <summary>
      /// 1 or 2 skips drive evaluation in run___; 2 also skips the port lamps.
      /// </summary>
      public int proportionnal___;
      public int pleaseredraw___;
      /// <summary>
      /// 1 is side 1, 0 side 2 and 2 the centre; run___'s switch also handles 3 for model 8.
      /// </summary>
      public uint etat___;
      public uint lastetat___;
      /// <summary>
      /// Whether model 2's position passes, written by runvalve2con___.
      /// </summary>
      public int internaletat1___;
      public int internaletat2___;
      /// <summary>
      /// Opening per side for model 2; 0 or less closes that position.
      /// </summary>
      public double openprc1___;
      public double openprc2___;
      public uint num___;
      /// <summary>
      /// Probe anchors, set by getconnexion___ to the box centres.
      /// </summary>
      public int mec2apos1x___;
      public int mec2apos1y___;
      public int mec2apos2x___;
      public int mec2apos2y___;
      public int mec2bpos1x___;
      public int mec2bpos1y___;
      public int mec2bpos2x___;
      public int mec2bpos2y___;
      /// <summary>
      /// Last electric input per slot, either the variable read or the coil state. It is kept
      /// across calls when a read fails or yengine_e___ is set.
      /// </summary>
      public int drive1elecmecvalue___;
      public int drive2elecmecvalue___;
      public int driveb1elecmecvalue___;
      public int driveb2elecmecvalue___;
      /// <summary>
      /// 1 when the slot's last variable read succeeded, else 0.
      /// </summary>
      public int quickread1___;
      public int quickread2___;
      public int quickreadb1___;
      public int quickreadb2___;
      /// <summary>
      /// Pilot state per slot from the last threshold test, 1 when active.
      /// </summary>
      public int drive1pneuvalue___;
      public int drive2pneuvalue___;
      public int driveb1pneuvalue___;
      public int driveb2pneuvalue___;
      /// <summary>
      /// Connection indices written by getconnexion___ and read by run___.
      /// </summary>
      public int pneucmdpos1___;
      public int pneucmdpos2___;
      public int pneucmdposb1___;
      public int pneucmdposb2___;
      public int eleccmdpos1___;
      public int eleccmdpos2___;
      public int eleccmdposb1___;
      public int eleccmdposb2___;
      /// <summary>
      /// Pilot thresholds per slot, 800 by default.
      /// </summary>
      public double seuilpneu1A___;
      public double seuilpneu2A___;
      public double seuilpneu1B___;
      public double seuilpneu2B___;
      /// <summary>
      /// Per-terminal flags, 1 while that coil terminal is at 12 or more.
      /// </summary>
      public uint visuelec21___;
      public uint visuelec31___;
      public uint visuelec22___;
      public uint visuelec32___;
      public uint visuelecb21___;
      public uint visuelecb31___;
      public uint visuelecb22___;
      public uint visuelecb32___;
      /// <summary>
      /// Port lamps, 1 while that port's input is at least 800.
      /// </summary>
      public int visuetat1___;
      public int visuetat2___;
      public int visuetat3___;
      public int visuetat4___;
      public int visuetat5___;
      public int visuetat6___;
      /// <summary>
      /// Non-zero freezes coil evaluation and terminal write-back in run___.
      /// </summary>
      public int yengine_e___;
      public int yengine___;
      /// <summary>
      /// Last mouse event, set to -1 by init___.
      /// </summary>
      public int lastevent___;
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 16)]
      public int[] rs___;
      public double flux___;
      /// <summary>
      /// 2 makes run___ send the passages of forcepos___.
      /// </summary>
      public int forcemode___;
      public int forcepos___;
      public double opening___;
    }
    /// <summary>
    /// All persistent state; getD and getconf___ hand out this same object.
    /// </summary>
    public datas D = new datas();
    /// <summary>
    /// Unmanaged block from dllinit___ that validatedata___ copies to and from.
    /// </summary>
    private System.IntPtr acodata;
    /// <summary>
    /// etat___ at the last redraw, compared by afterrun___.
    /// </summary>
    uint _lastetat;
    /// <summary>
    /// Packed lamp and electric bits at the last redraw, compared by afterrun___.
    /// </summary>
    int _lastpetat;
}
